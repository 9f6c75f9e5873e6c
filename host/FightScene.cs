// Fighting: the sword and the grappling hook in hand, the sharks and their spawner, the kraken and its zone.
using UnityEngine;

public static class FightScene
{
    public static ItemTool Sword(GameObject tool) => tool.AddComponent<ItemTool>();
    public static ItemTool Grapple(GameObject tool) => tool.AddComponent<ItemTool>();

    public static void BuildScene()
    {
    }
}
