/// <summary>
/// The device family whose binding icons the controls screen shows, chosen from the current gamepad's
/// name (ControlRebindingManager). Stored as an int in the scene.
/// </summary>
public enum ControllerType
{
    KeyboardMouse,
    Xbox,
    PlayStation,
    SteamDeck,
    Switch
}
