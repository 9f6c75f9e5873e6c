/// <summary>
/// What interacting with a quest point does: DIALOGUE steps through its dialogue lines, DEFAULT
/// submits to the quest flow (start, help or finish the quest).
/// </summary>
public enum InputEventContext
{
    DEFAULT,
    DIALOGUE
}
