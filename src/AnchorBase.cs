using Mirror;
using UnityEngine;

/// <summary>
/// Interaction point for the anchor. It only raises a flag, and Anchor.Update consumes that flag
/// and sends the commands.
/// </summary>
public class AnchorBase : MonoBehaviour, IInteractable//everything related to the interraction for the anchor
{
	public bool isPressed;
	private Anchor anchor;

	private void Start()
	{
		anchor = GetComponentInParent<Anchor>();
	}

	public void Interact(Player player)
    {
        isPressed = true;
    }

    public string GetLabel(Player player)
    {
		//If the boat has its anchor dropped off
		if (!anchor.hasBeenLaunch) return "Drop Anchor";
        // This label is also shown while a return is in progress.
        return "Retrieve Anchor";
    }
}
