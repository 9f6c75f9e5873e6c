// Fishing: the rod in hand, its bobber, the skill check and the fish.
using UnityEngine;

public static class FishingScene
{
    public static ItemTool Rod(GameObject tool) => tool.AddComponent<ItemTool>();

    public static void BuildScene()
    {
    }
}
