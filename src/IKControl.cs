/*
 * Keeps the character's feet from sinking into the ground. After animation, it casts down from
 * each foot bone and raises any foot lying below the hit point plus an offset.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Animator))]
public class IKControl : MonoBehaviour
{
    protected Animator animator;

    [Header("Foot IK")]
    public bool footIKActive = true;
    public float footRaycastDistance = 3f;
    public float footOffset = 0.05f;
    public LayerMask groundMask;
    public bool isGrounded = false;
    [Range(0f, 1f)] public float footIKWeight = 1f;
    public float footSnapSpeed = 15f;

    private Transform leftFootTransform;
    private Transform rightFootTransform;

    void Start()
    {
        animator = GetComponent<Animator>();
        Transform[] childrens = GetComponentsInChildren<Transform>();
        // Found by exact name among all child transforms at Start. A missing bone stays null, and
        // that foot is then skipped.
        leftFootTransform = childrens.FirstOrDefault(t => t.name == "j_feet_L");
        rightFootTransform = childrens.FirstOrDefault(t => t.name == "j_feet_R");
    }

    /// <summary>
    /// LateUpdate runs after the Animator has posed the bones, so the lift overrides the animated
    /// position for this frame. It only runs while isGrounded is true, and this class never sets
    /// that field.
    /// </summary>
    void LateUpdate()
    {
        if (!footIKActive || !isGrounded) return;

        CorrectFoot(leftFootTransform);
        CorrectFoot(rightFootTransform);
    }

    private void CorrectFoot(Transform foot)
    {
        if (foot == null) return;

        // Starting 0.5 above the foot lets the ray find ground the foot has already sunk into.
        Vector3 rayOrigin = foot.position + Vector3.up * 0.5f;
        RaycastHit hit;

        if (Physics.Raycast(rayOrigin, Vector3.down, out hit, footRaycastDistance, groundMask))
        {
            // Example: a foot at 0, a ground hit at 0.1 and an offset of 0.05 give a target of
            // 0.15 and a lift of 0.15. A foot already above the target is left alone.
            Vector3 groundPos = hit.point + Vector3.up * footOffset;

            // Only raise feet
            if (foot.position.y < groundPos.y)
            {
                float liftAmount = groundPos.y - foot.position.y;
                foot.position += Vector3.up * liftAmount;
            }
        }
    }
}
