/// <summary>
/// What a boat part is made of; Boat gives each its density for the part's mass. Stored as an int in
/// BuildData assets, so new values go at the end.
/// </summary>
public enum MaterialType
{
    Wood,
    HeavyWood,
    Plastic,
    Metal
}
