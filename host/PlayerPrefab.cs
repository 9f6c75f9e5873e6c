// The game player prefab and the parts of the gameplay scene that serve the player (HUD, pause menu...).
using Mirror;
using UnityEngine;

public static class PlayerPrefab
{
    public static GameObject Build(GameObject barrel)
    {
        // Standing on the boat's deck.
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        go.transform.position = new Vector3(0f, 1.5f, 0f);
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<NetworkTransform>();
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        Fields.Set(go.AddComponent<Player>(), "barrelPrefab", barrel);
        return go;
    }

    public static void BuildScene()
    {
    }
}
