/// <summary>
/// The kind of a boat part, kept in BuildData assets as an int. No script tells the kinds apart yet,
/// so none is named.
/// </summary>
public enum BuildType
{
}
