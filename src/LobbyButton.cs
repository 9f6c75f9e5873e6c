using UnityEngine;

/// <summary>
/// A customisation button of the room, one set per player slot. LobbyRoomPlayer shows the buttons of
/// the connected slots and points each at the connection of the player in that slot.
/// </summary>
public class LobbyButton : MonoBehaviour
{
    [Tooltip("Slot of the player this button is for, from 1; 0 belongs to no player.")]
    public int playerIndex;

    /// <summary>The connection this button sends its commands for.</summary>
    [HideInInspector] public int connectionId;
}
