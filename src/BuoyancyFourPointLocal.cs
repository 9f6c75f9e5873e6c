/*
 * Floats a rigidbody on a WavesGeneratorLocal surface by sampling water height under four hull
 * corners each frame and applying per-corner lift and torques each physics step. OnEnable locates
 * the generator and builds local-space corner sets at the bottom and top of the collider bounds.
 * Update picks the set to use from whether the hull is flipped, fills waterHeights and fits a
 * target normal through those heights. FixedUpdate reads that shared state: only submerged corners
 * receive lift, vertical damping runs while any corner is submerged, the hull is tilted toward the
 * normal, and recovery forces roll it back while flipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuoyancyFourPointLocal : MonoBehaviour
{
    [Header("Float Point Settings")]
    [Range(0.1f, 1f)]
    public float cornerOffset = 0.45f;
    public bool showFloatPoints = true;

    [Header("Force Settings")]
    [Range(0.1f, 100f)]
    public float buoyancyStrength = 2.0f;
    [Range(0f, 2f)]
    public float rotationSpeed = 1.0f;
    /// <summary>
    /// Fraction of angular velocity removed each physics step.
    /// </summary>
    [Range(0f, 1f)]
    public float rotationDamping = 0.1f;
    [Header("Flip Recovery")]
    [Range(0f, 5f)]
    public float flipRecoveryForce = 1.0f;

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

    /// <summary>
    /// Top-of-bounds corners used while flipped; both sets share the corner order (-x,-z), (+x,-z),
    /// (+x,+z), (-x,+z), so waterHeights[i] matches either.
    /// </summary>
    public Vector3[] floatPointsTop = new Vector3[4];
    public Vector3[] floatPointsBottom = new Vector3[4];
    /// <summary>
    /// Filled in Update and read in FixedUpdate and the gizmos.
    /// </summary>
    private float[] waterHeights = new float[4];

    public WavesGeneratorLocal waterSource;

    [Range(-1f, 1f)]
    public float floatPointHeight = 0f;

    [Range(-1f, 0.5f)]
    public float flippedThreshold = 0f;


    private Vector3 targetNormal = Vector3.up;
    private Vector3 targetCenter = Vector3.zero;
    private Rigidbody rigidBody;
    private Collider cachedCollider;

    private bool isFlipped = false;

    /// <summary>
    /// Without a generator this returns before caching the rigidbody, and every later update stops
    /// at its waterSource check.
    /// </summary>
    void OnEnable()
    {
        // Find the wave generator in the scene
        waterSource = FindAnyObjectByType<WavesGeneratorLocal>(FindObjectsInactive.Include);
        if (waterSource == null)
        {
            return;
        }

        rigidBody = GetComponent<Rigidbody>();
        cachedCollider = GetComponent<Collider>();
        CreateFloatPoints();

        rigidBody.useGravity = true;
        rigidBody.linearDamping = linearDrag;
        rigidBody.angularDamping = angularDrag;
    }

    /// <summary>
    /// Resets rotation while reading Collider.bounds, a world-axis box, so the box matches the
    /// hull's own axes; InverseTransformPoint then turns each corner into a local point that moves
    /// with the hull.
    /// </summary>
    void CreateFloatPoints()
    {
        if (cachedCollider == null) { return; } 

        Quaternion currentRotation = transform.rotation;
        transform.rotation = Quaternion.identity;

        Bounds bounds = cachedCollider.bounds;
        Vector3 size = bounds.size;
        Vector3 center = bounds.center;


        float xOffset = size.x * cornerOffset;
        float zOffset = size.z * cornerOffset;

        // Example: min.y = 1, size.y = 1 and floatPointHeight = 0.2 put the bottom points at y 1.2
        // and the top points at y 1.8.
        float baseHeight = bounds.min.y + (floatPointHeight * size.y);
        float topHeight = bounds.max.y - (floatPointHeight * size.y);

        floatPointsBottom[0] = transform.InverseTransformPoint(center + new Vector3(-xOffset, baseHeight - center.y, -zOffset));
        floatPointsBottom[1] = transform.InverseTransformPoint(center + new Vector3(xOffset, baseHeight - center.y, -zOffset));
        floatPointsBottom[2] = transform.InverseTransformPoint(center + new Vector3(xOffset, baseHeight - center.y, zOffset));
        floatPointsBottom[3] = transform.InverseTransformPoint(center + new Vector3(-xOffset, baseHeight - center.y, zOffset));

        floatPointsTop[0] = transform.InverseTransformPoint(center + new Vector3(-xOffset, topHeight - center.y, -zOffset));
        floatPointsTop[1] = transform.InverseTransformPoint(center + new Vector3(xOffset, topHeight - center.y, -zOffset));
        floatPointsTop[2] = transform.InverseTransformPoint(center + new Vector3(xOffset, topHeight - center.y, zOffset));
        floatPointsTop[3] = transform.InverseTransformPoint(center + new Vector3(-xOffset, topHeight - center.y, zOffset));

        // Restores the rotation read before the reset.
        transform.rotation = currentRotation;
    }

    void Update()
    {
        // No sampling happens until the generator has a readback.
        if (waterSource == null || waterSource.physicsReadback == null) { return; }

        // Flip detection
        isFlipped = transform.up.y < flippedThreshold;

        // When flipped, the top corners are the lowest and take over from the bottom set.
        Vector3[] activeFloatPoints = isFlipped ? floatPointsTop : floatPointsBottom;

        // Sample water heights for all four corners
        for (int i = 0; i < 4; i++)
        {
            Vector3 worldPos = transform.TransformPoint(activeFloatPoints[i]);
            waterHeights[i] = waterSource.GetWaterHeight(worldPos);
        }

        // Calculate target orientation based on sea surface
        CalculateTargetPlane(activeFloatPoints);
    }

    /// <summary>
    /// Places each active corner at its sampled water height, fits a plane through the four results
    /// and leaves a normal with non-negative y in targetNormal.
    /// </summary>
    void CalculateTargetPlane(Vector3[] activeFloatPoints)
    {
        // Create points at the water surface for all four corners
        List<Vector3> surfacePoints = new List<Vector3>();
        for (int i = 0; i < 4; i++)
        {
            Vector3 worldPos = transform.TransformPoint(activeFloatPoints[i]);
            surfacePoints.Add(new Vector3(worldPos.x, waterHeights[i], worldPos.z));
        }

        // Fit a plane through the water surface points
        Buoyancy.Fit.Plane(surfacePoints, out targetCenter, out targetNormal);

        // If flipped, we want to flip the normal so the boat rights itself
        if (isFlipped)
        {
            targetNormal = -targetNormal;
        }

        // Ensure the normal is pointing in the correct direction
        if (targetNormal.y < 0)
        {
            targetNormal = -targetNormal;
        }
    }

    void FixedUpdate()
    {
        // Uses the waterHeights and isFlipped set by the latest Update.
        if (waterSource == null || waterSource.physicsReadback == null) { return; }

        ApplyBuoyancyForces();

        // Always apply rotation forces, but flip-recovery has priority
        ApplyRotationalForces();
        if (isFlipped && flipRecoveryForce > 0f)
        {
            ApplyFlipRecovery();
        }
    }

    /// <summary>
    /// Only corners below the surface get lift, each in proportion to its depth, and applying the
    /// force at the corner also tilts the hull toward the water.
    /// </summary>
    void ApplyBuoyancyForces()
    {
        Vector3[] activeFloatPoints = isFlipped ? floatPointsTop : floatPointsBottom;

        float totalUpForce = 0f;
        int pointsInWater = 0;


        // Apply separate buoyancy at each corner for better stability
        for (int i = 0; i < 4; i++)
        {
            Vector3 worldPos = transform.TransformPoint(activeFloatPoints[i]);
            float heightOffset = waterHeights[i] - worldPos.y;

            if (heightOffset > 0f)
            {
                // Example: depth 0.4, buoyancyStrength 2 and mass 50 give 0.4 × 2 × 50 × 0.25 = 10
                // upward here.
                float upForce = heightOffset * buoyancyStrength * rigidBody.mass * 0.25f;
                Vector3 buoyancyForce = Vector3.up * upForce;

                rigidBody.AddForceAtPosition(buoyancyForce, worldPos);
                totalUpForce += upForce;
                pointsInWater++;
            }
        }

        // Apply height damping only when part of the boat is in water
        if (pointsInWater > 0)
        {
            Vector3 vel = rigidBody.linearVelocity;
            // At heightDamping 0.3 the vertical speed keeps 70% each step.
            vel.y *= (1f - heightDamping);
            rigidBody.linearVelocity = vel;
        }
    }

    void ApplyRotationalForces()
    {
        // Calculate the torque needed to align with water surface
        // The hull's up tilted onto the normal, so the target keeps the heading.
        Quaternion targetRotation = Quaternion.FromToRotation(transform.up, targetNormal) * transform.rotation;
        Quaternion currentRotation = transform.rotation;

        Quaternion deltaRotation = targetRotation * Quaternion.Inverse(currentRotation);
        deltaRotation.ToAngleAxis(out float angle, out Vector3 axis);

        // Maps ToAngleAxis's 0..360 range to -180..180, so 270 becomes -90.
        if (angle > 180f) angle -= 360f;

        // Skips an already aligned hull and a NaN axis.
        if (angle != 0 && !float.IsNaN(axis.x))
        {
            // The target keeps the heading, so the torque only tilts the hull.
            Vector3 torque = axis * angle * Mathf.Deg2Rad * rotationSpeed * rigidBody.mass;
            rigidBody.AddTorque(torque, ForceMode.Force);
        }

        // Additional upright correction
        if (!isFlipped && uprightForce > 0f)
        {
            // Length equals the sine of the tilt, so this correction grows with tilt up to 90
            // degrees.
            Vector3 uprightTorque = Vector3.Cross(transform.up, Vector3.up) * uprightForce * rigidBody.mass;
            rigidBody.AddTorque(uprightTorque, ForceMode.Force);
        }

        // Apply angular damping
        rigidBody.angularVelocity *= (1f - rotationDamping);
    }

    /// <summary>
    /// Adds a torque toward world up and an upward push beside the centre of mass; at exact
    /// inversion the cross product is zero and only the push acts.
    /// </summary>
    void ApplyFlipRecovery()
    {
        // Strong recovery torque to flip right-side up
        // Use the boat's up vector and force a strong torque toward world up
        Vector3 boatUp = transform.up;
        Vector3 worldUp = Vector3.up;

        // Cross product for axis of rotation
        Vector3 torqueAxis = Vector3.Cross(boatUp, worldUp);

        // Apply strong torque in the direction that will flip the boat back
        Vector3 recoveryTorque = torqueAxis * flipRecoveryForce * rigidBody.mass;
        rigidBody.AddTorque(recoveryTorque, ForceMode.Force);

        // Apply upward lift at the side currently facing up to help right the boat
        Vector3 sideAxis = transform.right;
        Vector3 shiftedCenter = rigidBody.worldCenterOfMass;
        if (cachedCollider != null)
        {
            // The push sits 0.3 of the collider's current world-box width along +right from the
            // centre of mass.
            rigidBody.AddForceAtPosition(Vector3.up * flipRecoveryForce * rigidBody.mass * 0.5f, shiftedCenter + sideAxis * cachedCollider.bounds.size.x * 0.3f);
        }
        else
        {
            rigidBody.AddForceAtPosition(Vector3.up * flipRecoveryForce * rigidBody.mass * 0.5f, transform.TransformPoint(floatPointsBottom[1]));
        }
    }

    /// <summary>
    /// Editor visuals for both corner sets, the sampled water heights and, in play mode, the fitted
    /// plane and flip marker.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!showFloatPoints) { return; }
        if (floatPointsBottom == null || floatPointsBottom.Length != 4) { return; }
        if (floatPointsTop == null || floatPointsTop.Length != 4) { return; }

        // Outside play mode the bottom set is shown as active.
        Vector3[] active = (Application.isPlaying && isFlipped) ? floatPointsTop : floatPointsBottom;
        Vector3[] inactive = (Application.isPlaying && isFlipped) ? floatPointsBottom : floatPointsTop;

        // Draw active points
        for (int i = 0; i < 4; i++)
        {
            if(transform == null) { continue; }
            Vector3 worldPos = transform.TransformPoint(active[i]);

            Gizmos.color = (Application.isPlaying && isFlipped) ? Color.red : Color.yellow;
            Gizmos.DrawSphere(worldPos, 0.2f);

            // Draw water surface projection
            if (Application.isPlaying && waterSource != null && waterSource.physicsReadback != null)
            {
                Vector3 waterPos = new Vector3(worldPos.x, waterHeights[i], worldPos.z);
                Gizmos.color = worldPos.y < waterHeights[i] ? Color.blue : Color.red;
                Gizmos.DrawLine(worldPos, waterPos);
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(waterPos, 0.15f);
            }
        }

        // Draw inactive points in grey
        Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        for (int i = 0; i < 4; i++)
        {
            if(transform == null) { continue; }
            Vector3 worldPos = transform.TransformPoint(inactive[i]);
            Gizmos.DrawWireSphere(worldPos, 0.15f);
        }


        // Draw target plane orientation
        if (Application.isPlaying && waterSource != null)
        {
            Gizmos.color = isFlipped ? Color.red : Color.green;
            Vector3 center = transform.position;
            Gizmos.DrawRay(center, targetNormal * 2f);

            DrawGizmoPlane(center, targetNormal, 3f);

            // Draw flip indicator
            if (isFlipped)
            {
                Gizmos.color = Color.red;
                Vector3 flipIndicator = Vector3.up * 2f;
                Gizmos.DrawLine(center + flipIndicator - Vector3.right, center + flipIndicator + Vector3.right);
                Gizmos.DrawLine(center + flipIndicator - Vector3.forward, center + flipIndicator + Vector3.forward);
            }
        }

        // Show center of mass
        if (rigidBody != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(rigidBody.worldCenterOfMass, 0.3f);

            // Show up vector
            Gizmos.color = (Application.isPlaying && isFlipped) ? Color.red : Color.green;
            Gizmos.DrawRay(rigidBody.worldCenterOfMass, transform.up * 1.5f);
        }
    }

    /// <summary>
    /// Rotates a vector perpendicular to the normal by 90 degrees about it to get the square's
    /// corners; a forward normal swaps forward for up to avoid a zero cross product.
    /// </summary>
    void DrawGizmoPlane(Vector3 position, Vector3 normal, float size)
    {
        Vector3 offset;
        if (normal.normalized != Vector3.forward)
            offset = Vector3.Cross(normal, Vector3.forward).normalized * size;
        else
            offset = Vector3.Cross(normal, Vector3.up).normalized * size;

        Quaternion rot = Quaternion.AngleAxis(90f, normal);
        Vector3 a = position + offset;
        Vector3 b = position + (rot * offset);
        Vector3 c = position - offset;
        Vector3 d = position - (rot * offset);

        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(b, c);
        Gizmos.DrawLine(c, d);
        Gizmos.DrawLine(d, a);
    }

    void OnDisable()
    {
        // Gravity stays on after disabling, as OnEnable sets it.
        if (rigidBody != null)
        {
            rigidBody.useGravity = true;
        }
    }
}
