/*
 * Applies sailing physics to the boat's Rigidbody on each physics step. While no anchor is out,
 * each mast pushes by its sail's angle to the wind, a keel drag removes sideways slide, and the
 * tiller adds yaw torque; with an anchor out, the server brakes instead. Tiller, masts and anchors
 * stay null until Boat's refresh calls UpdateBoatSize, and until then the forces that need them
 * are skipped. On the server, once per timeCheck seconds, the first anchor is launched when no
 * player is within distToStop.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class BoatController : NetworkBehaviour
{
    /// <summary>
    /// Cached player list, scanned again only when its length differs from the server's connection
    /// count.
    /// </summary>
    private Player[] players = new Player[] { };
    
    [Header("Movement Values")]
    public float maxSpeed = 30f;
    public float steerForce = 0.2f;
    public float dragCoefficient = 5f;

    public float brakeForce = 0.1f;

    [Header("Sail Values")]
    public float sailRotationSpeed = 30f;
    public float sailMaxRotationAngle = 80f;
    public float sailFrontWindThreshold = 30f;
    public float sailDangerThreshold = 5f;
    
    [Header("Tiller Values")]
    public float tillerRotationSpeed = 180f;
    public float tillerBackRotationSpeed = 60f;
    public float tillerMaxRotationAngle = 360f;
    public float rudderMaxRotationAngle = 55f;

    [Header("References")]
    private WavesGenerator wavesGenerator;
    private Boat boat;
    private Rigidbody rb;
    private BoatMast[] masts;
    private Tiller tiller;
    private Anchor[] anchors;

    public AnimationCurve turningCurve;
    public bool isStopped;
    public AnimationCurve speedCurve;
    
    [Header("CheckPlayerDist")] [SerializeField] private float timeCheck = 5f;

    private float timerCheck;
    private float distToStop = 50f;

    private void Start()
    {
        wavesGenerator = FindFirstObjectByType<WavesGenerator>(FindObjectsInactive.Include);
        boat = GetComponent<Boat>();
        rb = GetComponent<Rigidbody>();
    }
    

    public void UpdateBoatSize()
    {
        if (boat == null) return;
        tiller = boat.GetComponentInChildren<Tiller>();
        masts = boat.GetComponentsInChildren<BoatMast>();
        anchors = boat.GetComponentsInChildren<Anchor>();
    }

    private void FixedUpdate()
    {
        isStopped = !canMove();
        if (!isStopped)
        {
            ApplyWindForce();
            ApplyRudderForce();
        }
        else
        {
            BrakeBoat();
        }

        CheckDistanceToBrake();
    }

    private bool canMove()
    {
        // A missing anchor list means the boat can move; a single launched anchor stops it.
        if (anchors == null) return true;
        foreach (var anchor in anchors)
        {
            if (anchor.hasBeenLaunch)
                return false;
        }

        return true;
    }

    private void ApplyWindForce()
    {
        if (masts == null) return;
        foreach (var mast in masts)
        {
            if (mast == null) continue;
            var windDir = wavesGenerator.wavesSettings.local.windDirection + 180;
            var angle = Mathf.DeltaAngle(mast.sailMesh.transform.eulerAngles.y - 90, windDir);
            angle = Mathf.Abs(angle);
            
            Vector3 forceDirection;
            var velocityMagnitude = 0f;

            // Magnitude grows with the angle past the head-wind threshold. With a threshold of 30,
            // angle 105 gives t = 0.5 and 2 * 0.5^0.4 ≈ 1.52, and angle 180 gives 2 before the
            // downwind cut.
            if (angle <= sailFrontWindThreshold)
            {
                // vent de face
                forceDirection = Vector3.zero;
            }
            else
            {
                // proportion restante du triangle
                var t = (angle - sailFrontWindThreshold) / (180f - sailFrontWindThreshold);
                // exposant < 1 compresse davantage les valeurs élevées
                velocityMagnitude = 2f * Mathf.Pow(t, 0.4f);
                
                // limite la vitesse quand le bateau est presque enclavée le vent arrière
                if (angle >= 180f - sailDangerThreshold)
                {
                    // In the last sailDangerThreshold degrees before straight downwind, up to 0.5
                    // is subtracted. At angle = 180 the magnitude is 2 - 0.5 = 1.5.
                    var reduce = (angle - (180f - sailDangerThreshold)) / sailDangerThreshold;
                    velocityMagnitude -= 0.5f * reduce;
                }

                if (tiller)
                    forceDirection = tiller.transform.forward;
                else
                    forceDirection = mast.sailMesh.transform.forward;

                // Then scaled by the speed curve at the current wind speed and by the mast's sail
                // force, and by 1000 in AddForce.
                velocityMagnitude *= speedCurve.Evaluate(wavesGenerator.wavesSettings.local.windSpeed) * mast.sailForce;
            }

            // The speed cap is checked per mast, so above maxSpeed no wind force is added at all.
            if (rb.linearVelocity.magnitude < maxSpeed)
            {
                rb.AddForce(forceDirection * velocityMagnitude * 1000);
            }
        }
        // The keel acts once a step, however many masts there are.
        if (masts.Length > 0) SidewaysForce();
    }

    /// <summary>
    /// Cancels sideways velocity in the frame of the tiller, else the first mast, else the boat. At
    /// a lateral speed of 2 with dragCoefficient 5, the acceleration is 10 against the slide,
    /// whatever the mass.
    /// </summary>
    private void SidewaysForce()
    {
        var hasMast = masts[0] != null;
        Vector3 localVelocity;
        if (tiller)
            localVelocity = tiller.transform.InverseTransformDirection(rb.linearVelocity);
        else if (hasMast)
            localVelocity = masts[0].transform.InverseTransformDirection(rb.linearVelocity);
        else
            localVelocity = transform.InverseTransformDirection(rb.linearVelocity);
        
        var dragLocalSpace = -localVelocity.x * dragCoefficient;

        Vector3 force;
        if (tiller)
            force = tiller.transform.right * dragLocalSpace;
        else if (hasMast)
            force = masts[0].transform.right * dragLocalSpace;
        else
            force = transform.right * dragLocalSpace;
        rb.AddForceAtPosition(force, rb.worldCenterOfMass, ForceMode.Acceleration);
    }

    private void ApplyRudderForce()
    {
        if (!tiller) return;
        var speedRatio = Mathf.Clamp01(rb.linearVelocity.magnitude / maxSpeed);
        // The tiller angle over 360 sets the share of steerForce: 180 degrees with a curve value
        // of 1 gives 0.1. Mathf.Sign(0) is 1 and speedRatio is never negative, so the last factor
        // is always 1.
        var amount = steerForce * tiller.CurrentRotation / 360f * turningCurve.Evaluate(Mathf.Abs(speedRatio)) *
                     Mathf.Sign(speedRatio);
        
        rb.AddRelativeTorque(amount * transform.up, ForceMode.Acceleration);
    }

    private void BrakeBoat()
    {
        if (!isServer) return;

        // linear brake
        var dragForce = -rb.linearVelocity * brakeForce * rb.mass;
        rb.AddForce(dragForce);

        // brake angular but keep an Y
        var angVel = rb.angularVelocity;
        rb.angularVelocity = new Vector3(angVel.x, 0f, angVel.z);
    }

    private void CheckDistanceToBrake()
    {
        if (!isServer) return;

        // Each early return below skips the subtraction, so once past timeCheck the check repeats
        // every step until it gets through.
        timerCheck += Time.fixedDeltaTime;
        if (timerCheck > timeCheck)
        {
            if (anchors == null) return;

            if (anchors.Length == 0) return;
            foreach (var anchor in anchors)
            {
                if (anchor.hasBeenLaunch)
                    return;
            }

            // Subtracting rather than resetting keeps the period even.
            timerCheck -= timeCheck;
            
            if (NetworkServer.connections.Count != players.Length)
                players = FindObjectsByType<Player>(FindObjectsSortMode.None);
            var minDist = float.MaxValue;
            foreach (var player in players)
            {
                if (player == null) continue;
                var dist = Vector3.Distance(player.transform.position, transform.position);
                if (dist < minDist) minDist = dist;
            }

            // With no players, minDist stays at float.MaxValue, so the anchor is launched.
            if (minDist > distToStop)
            {
                //launch anchor
                anchors[0].CmdLaunch();
            }
        }
    }

    /// <summary>
    /// Launches only the first anchor, as the distance check does.
    /// </summary>
    public void ForceAnchorLaunch()
    {
        if (anchors == null) return;

        if (anchors.Length == 0) return;
        anchors[0].CmdLaunch();
    }
}
