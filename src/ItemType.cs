/// <summary>
/// What an item is for: Build items go to the build inventory, Loot to the loots, Tool items are held in
/// hand. Stored as an int in ItemData assets, so new values go at the end.
/// </summary>
public enum ItemType
{
    Build,
    Loot,
    Tool
}
