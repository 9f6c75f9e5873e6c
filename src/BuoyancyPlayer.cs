/*
 * Floats a Rigidbody on a wave surface by sampling the water height under four corner points and
 * pushing the body up at each submerged point. Start derives mass from the collider's bounds and
 * builds two local-space sets of corner points, one near the bottom of the collider and one near
 * the top. Each Update reads jump and crouch input, decides whether the body is flipped, picks the
 * matching point set, caches the water height under each point and fits a target plane through
 * them. Each FixedUpdate then uses those cached heights and that plane to apply point forces,
 * vertical damping, a tilt torque and, when flipped, a recovery push. Gizmos draw the points,
 * water levels and plane.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class BuoyancyPlayer : MonoBehaviour
{
    /// <summary>
    /// Each value is a key into MaterialDensities. A value without a density entry makes the
    /// dictionary lookup in ComputeMassFromVolume throw.
    /// </summary>
    public enum MaterialType
    {
        Wood,
    }
    
    // === PUBLIC SETTINGS ===
    public MaterialType material;
    /// <summary>
    /// Scales mass only. For example, 0.1 makes the body a tenth as heavy as a solid block of the
    /// same bounds.
    /// </summary>
    [Range(0.01f, 1f)][Tooltip("1 = Full, 0.1 = Hollow")] 
    public float solidFraction = 1.0f;

    /// <summary>
    /// Fraction of the collider height by which both point rows are moved inward from the bottom
    /// and top faces. Negative values push the rows outside the bounds.
    /// </summary>
    [Range(-1f, 1f)]
    public float floatPointHeight;
    /// <summary>
    /// cornerOffset is the fraction of collider width and depth from the centre to each corner
    /// point, so 0.45 keeps the points just inside the faces.
    /// </summary>
    [Header("Float Point Settings")]
    [Range(0.1f, 1f)]
    public float cornerOffset = 0.45f;
    public bool showFloatPoints = true;

    [Header("Force Settings")]
    [Range(0.1f, 10f)]
    public float buoyancyStrength = 2f;
    public float upSwimStrength = 5f;
    /// <summary>
    /// Defaults to 0, so holding crouch applies no upward force at a submerged point.
    /// </summary>
    public float downSwimStrength;
    public float buoyancyBaseStrength = 10f;
    /// <summary>
    /// Fixed upward force for each submerged point when no key is held; it is not scaled by mass or
    /// depth.
    /// </summary>
    public float buoyancyStabilisationStrength = 24.5f;
    [Range(0f, 2f)]
    public float rotationSpeed = 1f;
    [Range(0f, 1f)]
    public float rotationDamping = 0.1f;

    [Header("Flip Recovery")]
    [Range(0f, 5f)]
    public float flipRecoveryForce = 1f;
    /// <summary>
    /// Compared with transform.up.y. At the default of 0, the body counts as flipped once its up
    /// axis points below the horizontal.
    /// </summary>
    [Range(-1f, 0.5f)]
    public float flippedThreshold;

    [Header("Stabilization")]
    [Range(0f, 1f)]
    public float heightDamping = 0.3f;
    [Range(0f, 1f)]
    public float uprightForce = 0.2f;

    [Header("Physics")]
    [Range(0f, 1f)]
    public float linearDrag = 0.5f;
    [Range(0f, 1f)]
    public float angularDrag = 0.3f;

    // === PRIVATE VARIABLES ===
    private Vector3[] floatPointsTop = new Vector3[4];
    private Vector3[] floatPointsBottom = new Vector3[4];
    /// <summary>
    /// Written in Update and read in FixedUpdate and the gizmos, so physics steps use the heights
    /// from the latest rendered frame.
    /// </summary>
    private float[] waterHeights = new float[4];

    /// <summary>
    /// The defaults stand until Update first runs CalculateTargetPlane.
    /// </summary>
    private Vector3 targetNormal = Vector3.up;
    private Vector3 targetCenter = Vector3.zero;

    private Rigidbody rigidBody;
    private Collider cachedCollider;

    public WavesGenerator waterSource;

    // Holder for density of materials 
    private static readonly Dictionary<MaterialType, float> MaterialDensities = new()
        {
            { MaterialType.Wood, 500f }
        };

    private InputAction actionJump;
    private InputAction actionCrouch;

    // === FLIP DETECTION ===
    private bool isFlipped = false;

    /// <summary>
    /// Without a WavesGenerator this returns before input, collider, mass and float points are set
    /// up. Update and FixedUpdate then keep returning early because waterSource stays null.
    /// </summary>
    void Start()
    {
        waterSource = FindAnyObjectByType<WavesGenerator>();
        rigidBody = GetComponent<Rigidbody>();

        if (waterSource == null) return;

        actionJump = InputSystem.actions.FindAction("Jump");
        actionCrouch = InputSystem.actions.FindAction("Crouch");

        cachedCollider = GetComponent<Collider>();

        // Mass is set here, before any force reads rigidBody.mass.
        ComputeMassFromVolume();
        CreateFloatPoints();

        rigidBody.useGravity = true;
        rigidBody.linearDamping = linearDrag;
        rigidBody.angularDamping = angularDrag;
    }

    /// <summary>
    /// Uses the world-space axis-aligned bounds, so a rotated body is measured by its enclosing
    /// box. Example: 1 x 2 x 1 bounds of wood give 2 x 500 x 1 = 1000, and a solidFraction of 0.5
    /// halves that to 500.
    /// </summary>
    void ComputeMassFromVolume()
    {
        if (cachedCollider == null || rigidBody == null) return;

        Vector3 boundsSize = cachedCollider.bounds.size;
        float volume = boundsSize.x * boundsSize.y * boundsSize.z;

        float density = MaterialDensities[material];
        rigidBody.mass = volume * density * solidFraction;
    }
   
    void CreateFloatPoints()
    {
        // Float points are used to sample the water height and apply physics on it,
        // one set at the bottom of the collider and one set at the top.
        if (cachedCollider == null) return;

        // The body is held at identity rotation while the bounds are read and the points are
        // converted to local space. The original rotation is restored at the end.
        Quaternion originalRotation = transform.rotation;
        transform.rotation = Quaternion.identity;

        Bounds bounds = cachedCollider.bounds;
        Vector3 size = bounds.size;
        Vector3 center = bounds.center;

        // Offset for corners
        float xOffset = size.x * cornerOffset;
        float zOffset = size.z * cornerOffset;

        // Y positions for top and bottom points
        float bottomY = bounds.min.y + floatPointHeight * size.y;
        float topY = bounds.max.y - floatPointHeight * size.y;

        // The position of the float points (there's four of them)
        floatPointsBottom[0] = transform.InverseTransformPoint(center + new Vector3(-xOffset, bottomY - center.y, -zOffset));
        floatPointsBottom[1] = transform.InverseTransformPoint(center + new Vector3(xOffset, bottomY - center.y, -zOffset));
        floatPointsBottom[2] = transform.InverseTransformPoint(center + new Vector3(xOffset, bottomY - center.y, zOffset));
        floatPointsBottom[3] = transform.InverseTransformPoint(center + new Vector3(-xOffset, bottomY - center.y, zOffset));

        floatPointsTop[0] = transform.InverseTransformPoint(center + new Vector3(-xOffset, topY - center.y, -zOffset));
        floatPointsTop[1] = transform.InverseTransformPoint(center + new Vector3(xOffset, topY - center.y, -zOffset));
        floatPointsTop[2] = transform.InverseTransformPoint(center + new Vector3(xOffset, topY - center.y, zOffset));
        floatPointsTop[3] = transform.InverseTransformPoint(center + new Vector3(-xOffset, topY - center.y, zOffset));

        transform.rotation = originalRotation;
    }

    /// <summary>
    /// Does nothing until the water source has physics readback data, and FixedUpdate waits on the
    /// same condition. Heights must be cached before the plane is fitted from them.
    /// </summary>
    void Update()
    {
        if (waterSource == null || waterSource.physicsReadback == null) return;
        Swim();

        // detects when the player is flipped up/down
        isFlipped = transform.up.y < flippedThreshold;

        // When flipped, the top row faces the water, so it becomes the sampling set.
        Vector3[] activeFloatPoint = isFlipped ? floatPointsTop : floatPointsBottom;

        // for each float point, we sample the water height below it
        for (int i = 0; i < 4; i++)
        {
            Vector3 floatPoint = transform.TransformPoint(activeFloatPoint[i]);
            waterHeights[i] = waterSource.GetWaterHeight(floatPoint);
        }

        CalculateTargetPlane(activeFloatPoint);
    }

    /// <summary>
    /// Holding jump or crouch overwrites the inspector value of buoyancyStrength. The new value
    /// stays after the key is released, because nothing in this class restores it, and jump wins
    /// when both keys are held.
    /// </summary>
    private void Swim()
    {
        if (actionJump.IsPressed())
        {
            buoyancyStrength = upSwimStrength;
        }
        else if (actionCrouch.IsPressed())
        {
            buoyancyStrength = downSwimStrength;
        }
    }

    // create a plane from the active floatpoints
     private void CalculateTargetPlane(Vector3[] activeFloatPoints)
    {
        List<Vector3> worldFloatPoints = new();

        for (int i = 0; i < 4; i++)
        {
            Vector3 localPoint = activeFloatPoints[i];
            Vector3 worldPoint = transform.TransformPoint(localPoint);
            float waterHeight = waterHeights[i];

            // project the float point on the water surface
            worldFloatPoints.Add(new Vector3(worldPoint.x, waterHeight, worldPoint.z));
        }

        // Fit the best plane between the points
        Buoyancy.Fit.Plane(worldFloatPoints, out targetCenter, out targetNormal);
        // Taken together, the two sign checks leave the final normal with a y of zero or more. A
        // flipped fit is inverted here, then turned back below if that left it pointing down.
        if (isFlipped) targetNormal = -targetNormal;

        // we set the normals back to normal if they are below 0 (pointing down unnaturally)
        if (targetNormal.y < 0) targetNormal = -targetNormal;
    }

    void FixedUpdate()
    {
        if (waterSource == null || waterSource.physicsReadback == null) return;

        // Apply force in the rigidbody
        ApplyBuoyancyForces();

        // apply rotational force to tilt to the water
        ApplyRotationalForces();

        // flip recovery
        if (isFlipped && flipRecoveryForce > 0) ApplyFlipRecovery();
    }

    /// <summary>
    /// Each point is tested against its own cached water height, and a point above the water adds
    /// nothing. An unevenly submerged body therefore gets off-centre forces and tilts.
    /// </summary>
    private void ApplyBuoyancyForces()
    {
        Vector3[] activeFloatPoints = isFlipped ? floatPointsTop : floatPointsBottom;
        float totalForce = 0f;
        int submergedPoints = 0;

        // Apply force to all float points
        for (int i = 0; i < 4; i++)
        {
            Vector3 floatPoint = transform.TransformPoint(activeFloatPoints[i]);
            float waterHeight = waterHeights[i];

            // measures distance between float point and the water
            float submersion = waterHeight - floatPoint.y;

            // Submersion is depth below the surface. For example, water at 1.0 and a point at 0.7
            // give 0.3.
            if (submersion > 0) // submerged
            {
                // strength is multiplied by mass and split across the four float points
                float forceMagnitude = submersion * buoyancyStrength * rigidBody.mass * 0.25f;
                Vector3 forceVector = Vector3.up * forceMagnitude;

                // Input picks the force: jump gives upSwimStrength, crouch gives downSwimStrength,
                // otherwise the stabilisation value. Each is applied per submerged point
                // regardless of depth.
                if (actionJump.IsPressed())
                {
                    // if jump pressed => swim
                    forceVector = Vector3.up * upSwimStrength;
                }
                else if (actionCrouch.IsPressed())
                {
                    // if crouch presssed => dive 
                    forceVector = Vector3.up* downSwimStrength;
                }
                else
                {
                    if (submersion > -5f) forceVector = Vector3.up * buoyancyStabilisationStrength;
                    else forceVector = Vector3.up * upSwimStrength;
                }


                // buoyance from each float point 
                rigidBody.AddForceAtPosition(forceVector, floatPoint);
                totalForce += forceMagnitude;
                submergedPoints++;
            }
        }

        // Height stabilization
        if (submergedPoints > 0 && !rigidBody.isKinematic)
        {
            Vector3 velocity = rigidBody.linearVelocity;
            velocity.y *= (1f - heightDamping);
            rigidBody.linearVelocity = velocity;
        }
    }

    /// <summary>
    /// Composing FromToRotation with the current rotation gives a target whose up axis matches the
    /// plane normal. rotationDiff therefore reduces to that tilt alone, and the heading is left
    /// unchanged.
    /// </summary>
    private void ApplyRotationalForces()
    {
        // The body's up tilted onto the normal, so the target keeps the heading.
        Quaternion targetRotation = Quaternion.FromToRotation(transform.up, targetNormal) * transform.rotation;
        Quaternion currentRotation = transform.rotation;
        Quaternion rotationDiff = targetRotation * Quaternion.Inverse(currentRotation);

        rotationDiff.ToAngleAxis(out float angle, out Vector3 axis);
        // ToAngleAxis yields 0 to 360 degrees. Folding values above 180 into negatives turns the
        // shorter way, so 350 becomes -10.
        if (angle > 180f) angle -= 360f;

        // A zero angle or a NaN axis gives no usable rotation, so no torque is added.
        if (angle != 0 && !float.IsNaN(axis.x))
        {
            // Torque grows linearly with angle and mass. A 10 degree tilt with rotationSpeed 1 and
            // mass 100 gives about 0.1745 x 100 = 17.5.
            Vector3 torque = axis * (angle * Mathf.Deg2Rad * rotationSpeed * rigidBody.mass);
            rigidBody.AddTorque(torque, ForceMode.Force);
        }

        if (!isFlipped && uprightForce > 0)
        {
            // push the body back towards upright
            Vector3 uprightTorque = Vector3.Cross(transform.up, Vector3.up) * uprightForce * rigidBody.mass;
            rigidBody.AddTorque(uprightTorque, ForceMode.Force);
        }

        // rotational damp
        if (!rigidBody.isKinematic)
        {
            // Applied every fixed step, so 0.1 keeps 90% of the spin each step.
            rigidBody.angularVelocity *= (1f - rotationDamping);
        }
    }

    #region RecoveryImplementation
    /// <summary>
    /// FixedUpdate calls this only while flipped and when flipRecoveryForce is positive.
    /// </summary>
    private void ApplyFlipRecovery()
    {
        // apply a torque that turns the player back upright
        Vector3 bodyUp = transform.up;
        Vector3 up = Vector3.up;

        Vector3 crossProduct = Vector3.Cross(bodyUp, up);
        // Same axis as the upright torque, scaled by flipRecoveryForce and mass.
        rigidBody.AddTorque(crossProduct * flipRecoveryForce * rigidBody.mass, ForceMode.Force);

        // add an upward force on one side
        Vector3 right = transform.right;
        Vector3 center = rigidBody.worldCenterOfMass;

        // The push is off-centre by 30% of the bounds width along the body's right axis, so it
        // also rolls the body. For example, a width of 1 puts it 0.3 to the right, with magnitude
        // flipRecoveryForce x mass x 0.5.
        rigidBody.AddForceAtPosition(
            Vector3.up * flipRecoveryForce * rigidBody.mass * 0.5f,
            center + right * cachedCollider.bounds.size.x * 0.3f
        );
    }
    #endregion

    #region GizmoImplementation
    // visually display game objects, planes and vectors
    void OnDrawGizmos()
    {
        if (!showFloatPoints) return;
        if (floatPointsBottom == null || floatPointsBottom.Length != 4) return;
        if (floatPointsTop == null || floatPointsTop.Length != 4) return;

        // Outside play mode isFlipped is ignored, so the bottom row is always shown as active.
        Vector3[] activeFloatPoints = Application.isPlaying && isFlipped ? floatPointsTop : floatPointsBottom;
        Vector3[] inactiveFloatPoints = Application.isPlaying && isFlipped ? floatPointsBottom : floatPointsTop;

        // Points actifs
        for (int i = 0; i < 4; i++)
        {
            if (transform == null) continue;

            Vector3 worldPosActive = transform.TransformPoint(activeFloatPoints[i]);
            Gizmos.color = Application.isPlaying && isFlipped ? Color.red : Color.yellow;
            Gizmos.DrawSphere(worldPosActive, 0.2f);

            // Points at water level
            if (Application.isPlaying && waterSource != null && waterSource.physicsReadback != null)
            {
                Vector3 waterPos = new(worldPosActive.x, waterHeights[i], worldPosActive.z);
                // Blue when the point is under its sampled water height, red when it is above.
                Gizmos.color = worldPosActive.y < waterHeights[i] ? Color.blue : Color.red;
                Gizmos.DrawLine(worldPosActive, waterPos);
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(waterPos, 0.15f);
            }
        }

        // Points inactifs
        Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        for (int i = 0; i < 4; i++)
        {
            if (transform == null) continue;
            Vector3 worldPosInactive = transform.TransformPoint(inactiveFloatPoints[i]);
            Gizmos.DrawWireSphere(worldPosInactive, 0.15f);
        }

        // Plan normal
        if (Application.isPlaying && waterSource != null)
        {
            Gizmos.color = isFlipped ? Color.red : Color.green;
            Vector3 center = transform.position;
            Gizmos.DrawRay(center, targetNormal * 2f);

            // float plane
            DrawGizmoPlane(center, targetNormal, 3f);
            if (isFlipped)
            {
                // More rotation indication
                Gizmos.color = Color.red;
                Vector3 arrowBase = center + Vector3.up * 2f;
                Gizmos.DrawLine(arrowBase - Vector3.right, arrowBase + Vector3.right);
                Gizmos.DrawLine(arrowBase - Vector3.forward, arrowBase + Vector3.forward);
            }
        }

        if (rigidBody != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(rigidBody.worldCenterOfMass, 0.3f);

            // Axis y of the player
            Gizmos.color = Application.isPlaying && isFlipped ? Color.red : Color.green;
            Gizmos.DrawRay(rigidBody.worldCenterOfMass, transform.up * 1.5f);
        }
    }

    void DrawGizmoPlane(Vector3 position, Vector3 normal, float size)
    {
        Vector3 planeDirection;

        // Pick a vector lying in the plane, avoiding a cross product with a parallel vector
        if (normal.normalized != Vector3.forward)
        {
            // Vector3 inequality in Unity compares approximately, so a normal very close to
            // forward also takes the fallback.
            planeDirection = Vector3.Cross(normal, Vector3.forward).normalized * size;
        }
        else
        {
            planeDirection = Vector3.Cross(normal, Vector3.up).normalized * size;
        }

        // Rotate it a quarter turn around the normal to get the second direction
        Quaternion quarterTurn = Quaternion.AngleAxis(90.0f, normal);
        // The corners sit at plus and minus each of the two directions, so the outline is a square
        // centred on position with a half-diagonal of size.
        Vector3 upperCornerOne = position + planeDirection;
        Vector3 upperCornerTwo = position + quarterTurn * planeDirection;
        Vector3 bottomCornerOne = position - planeDirection;
        Vector3 bottomCornerTwo = position - quarterTurn * planeDirection;

        Gizmos.DrawLine(upperCornerOne, upperCornerTwo);
        Gizmos.DrawLine(upperCornerTwo, bottomCornerOne);
        Gizmos.DrawLine(bottomCornerOne, bottomCornerTwo);
        Gizmos.DrawLine(bottomCornerTwo, upperCornerOne);
    }
    #endregion


    /// <summary>
    /// Leaves gravity on when the component is disabled; the drag values set in Start are not
    /// reset.
    /// </summary>
    void OnDisable()
    {
        if (rigidBody != null) rigidBody.useGravity = true;
    }
}
