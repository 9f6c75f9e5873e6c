using Mirror;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles the specified Behaviours for the local Player and other Players.
/// </summary>
[Tooltip("These Behaviours will be toggled depending on if the GameObject is owned.")]
public class ToggleNetworkedBehaviours : NetworkBehaviour
{
    /// <summary>
    /// Represents an entry in the behaviours list to be toggled.
    /// </summary>
    [System.Serializable]
    private class BehaviourEntry
    {
        public Behaviour behaviourToToggle;

        [Tooltip("Set to true to keep the Behaviour enabled locally and disabled for others.\n" + "Set to false to keep the Behaviour disabled locally and enabled for others.")]
        public bool enabledForLocal;
    }

    [SerializeField]
    private List<BehaviourEntry> behaviours = new List<BehaviourEntry>();

    /// <summary>
    /// The result is enabled = (enabledForLocal == isLocalPlayer). For example, false enables the
    /// Behaviour only on other players' copies. A null behaviourToToggle throws and leaves the
    /// later entries untouched.
    /// </summary>
    private void Start()
    {
        // Now let's handle it by iterating through our list
        foreach (BehaviourEntry behaviour in behaviours)
        {
            // Enable Behaviours on the local player that are specified.
            // Disable Behaviours on other players that are specified.
            behaviour.behaviourToToggle.enabled =
                behaviour.enabledForLocal ?
                    isLocalPlayer :
                    !isLocalPlayer;
        }
    }
}
