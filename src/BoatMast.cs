/*
 * Turns the boat's sail from two on-screen buttons or the MoveMast input action, and makes the
 * flag and sail cloths follow the wind. Input is read each frame. Each physics step sends the turn
 * to the server, which adds it to a synced angle. Every peer clamps that angle to BoatController's
 * sailMaxRotationAngle and applies it as the sail mesh's local yaw. Wind direction and speed come
 * from WavesGenerator's local settings. A copy placed under a FakeBoat removes itself at Start.
 */
using UnityEngine;
using System.Collections.Generic;
using Mirror;
using UnityEngine.InputSystem;

public class BoatMast : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private RotateButton right;
    [SerializeField] private RotateButton left;
    [SerializeField] private GameObject flag;
    [SerializeField] private List<Cloth> sailCloth = new List<Cloth>();

    [Header("Flag Values")]
    public float sailForce = 2f;
    [SerializeField] private float windStrength = 10f;
    public GameObject sailMesh;

    [Header("Sail Colors")]
    [SerializeField] private Color baseColor = Color.white;
    [SerializeField] private Color alignedColor = Color.green;
    [SerializeField] private Color dangerColor = Color.red;

    private WavesGenerator wavesGenerator;

    [Header("Boat")]
    private BoatController boatController;
    private Boat boat;

    [SyncVar]
    private float currentRotation;

    private float initialYRotation;
    private Renderer sailRenderer;
    private InputAction moveInput;
    private Vector2 moveInputValue;

    void Start()
    {
        if (GetComponentInParent<FakeBoat>())
        {
            enabled = false; Destroy(this); // no Update or FixedUpdate in this frame either
            return;
        }

        wavesGenerator = FindFirstObjectByType<WavesGenerator>(FindObjectsInactive.Include);

        if (wavesGenerator == null)
            Debug.Log("No Waves Generator");

        boatController = FindFirstObjectByType<BoatController>();
        boat = FindFirstObjectByType<Boat>();
        moveInput = InputSystem.actions.FindAction("MoveMast");
    }

    void Update()
    {
        moveInputValue = moveInput.ReadValue<Vector2>();
    }

    void FixedUpdate()
    {
        float delta = 0;
        // If both directions are held, the left branch runs last and wins; with sailRotationSpeed
        // 30 and a 0.02 s fixed step, a press turns the sail 0.6 degrees per step, since
        // Time.deltaTime reads the fixed step inside FixedUpdate.
        if (right.isPressed || moveInputValue.x > 0)
        {
            delta = boatController.sailRotationSpeed * Time.deltaTime;
        }
        if (left.isPressed || moveInputValue.x < 0)
        {
            delta = -boatController.sailRotationSpeed * Time.deltaTime;
        }

        Vector3 localEuler = sailMesh.transform.localEulerAngles;
        if (delta != 0)
        {
            // The server adds the step to its own value, unclamped until its own FixedUpdate clamps
            // it, so a client's turn doesn't wait for its last step to sync back.
            CmdAddCurrentRotation(delta);
        }
        // Clamped on every peer before use; with a maximum angle of 60, a value of 61.2 becomes
        // 60.
        currentRotation = Mathf.Clamp(currentRotation, -boatController.sailMaxRotationAngle, boatController.sailMaxRotationAngle);
        sailMesh.transform.localEulerAngles = new Vector3(localEuler.x, initialYRotation + currentRotation, localEuler.z);
        UpdateFlag();
    }

    /// <summary>
    /// Any client may turn the sail, as no authority is required.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdAddCurrentRotation(float delta)
    {
        currentRotation += delta;
    }

    private void UpdateFlag()
    {
        // The wind angle is turned by 180 degrees; DeltaAngle then gives the signed shortest turn,
        // in -180..180, from the sail's world yaw to it, and that becomes the flag's local yaw.
        float windDir = wavesGenerator.wavesSettings.local.windDirection + 180;
        float angle = Mathf.DeltaAngle(sailMesh.transform.eulerAngles.y, windDir);

        flag.transform.localRotation = Quaternion.Euler(0f, angle, 0f);

        float radians = windDir * Mathf.Deg2Rad;
        // Maps the angle onto the XZ plane with cos on X and sin on Z, so 0 gives +X and 90 gives
        // +Z.
        Vector3 windDirection = new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians));

        // The same acceleration goes to the flag and to each sail cloth; with windStrength 10 and
        // windSpeed 3 its length is 30.
        flag.GetComponent<Cloth>().externalAcceleration = windDirection * windStrength * wavesGenerator.wavesSettings.local.windSpeed;
        foreach (Cloth cloth in sailCloth)
        {
            cloth.externalAcceleration = windDirection * windStrength * wavesGenerator.wavesSettings.local.windSpeed;
        }
    }

    private void UpdateSailColor()
    {
        float windDir = wavesGenerator.wavesSettings.local.windDirection;
        float angle = Mathf.DeltaAngle(sailMesh.transform.eulerAngles.y - 90, windDir);
        angle = Mathf.Abs(angle);

        Color glowColor = Color.white;

        if (angle > boatController.sailFrontWindThreshold)
        {
            float t = (angle - boatController.sailFrontWindThreshold) / (180f - boatController.sailFrontWindThreshold);
            glowColor = Color.Lerp(baseColor, alignedColor, t);

            if (angle >= 180f - boatController.sailDangerThreshold)
            {
                float dangerT = (angle - (180f - boatController.sailDangerThreshold)) / (boatController.sailDangerThreshold);
                glowColor = Color.Lerp(baseColor, dangerColor, dangerT);
            }
        }
        sailRenderer.material.color = glowColor;
    }
}
