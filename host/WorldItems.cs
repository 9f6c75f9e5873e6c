// What the player interacts with in the gameplay scene (resources, treasure, the shared inventory and gold)
// and what it needs for that (interaction, tools in hand).
using UnityEngine;

public static class WorldItems
{
    public static void AddToPlayer(GameObject player)
    {
    }

    public static void BuildScene()
    {
    }
}
