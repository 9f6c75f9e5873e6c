// The build menu of the gameplay scene: its pages of parts with their costs, and deleting parts.
public static class BuildMenu
{
    public static void BuildScene()
    {
    }
}
