/// <summary>
/// The role of a boat part: a Grounding part holds the Tools and Decoration parts placed on it, and
/// cannot be deleted while one overlaps it (DeleteBuild). Stored as an int in BuildData assets.
/// </summary>
public enum BuildCategory
{
    Grounding,
    Tools,
    Decoration
}
