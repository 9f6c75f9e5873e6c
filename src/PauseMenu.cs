using UnityEngine;

/// <summary>
/// The in-game pause menu. Its GameObject being active is what "paused" means: InputManager opens and
/// closes it with the Pause action and frees the cursor while it is open.
/// </summary>
public class PauseMenu : MonoBehaviour
{
}
