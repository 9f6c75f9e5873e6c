using UnityEngine;

/// <summary>
/// This class must be used on the OBJECT of the player model and the animator must be taken from the last position in the root node, also called Armature. 
/// This class manages the event functions of animations for components held in the hands.
/// </summary>
public class PlayerAnimationEvents : MonoBehaviour
{
    [SerializeField] Sword sword;

    /// <summary>
    /// Runs every frame so that sword follows the tool currently equipped on the root. When that
    /// tool is not a Sword, the previous reference is kept.
    /// </summary>
    private void LateUpdate()
    {
        SwitchItem switchItem = transform.root.GetComponent<SwitchItem>();

        if (switchItem != null && switchItem.CurrentTool is Sword) { 
            sword = (Sword)switchItem.CurrentTool;
        }
    }

    /// <summary>
    /// Animation events call this by name, so it must not be renamed.
    /// </summary>
    public void OnAttackTrailStart()
    {
        if (sword != null)
        {
            sword.OnAttackTrailStart();
        }
    }

    public void OnAttackTrailEnd()
    {
        if (sword != null)
        {
            sword.OnAttackTrailEnd();
        }
    }
}
