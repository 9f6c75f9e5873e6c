// The room ("Room") where hosted and joined players gather before the game, and the prefabs the room
// manager spawns in it.
using Mirror;
using ProximityChat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class RoomScene
{
    public const int Slots = 4;

    // What an inspector gives the room manager: its room player prefab.
    public static void SetUp(LobbyRoomManager manager)
    {
        manager.roomPlayerPrefab = BuildRoomPlayerPrefab();
    }

    public static void Build()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The slots where room players stand, in order.
        var spots = new GameObject("PlayerSpots") { tag = "Respawn" };
        for (int i = 0; i < Slots; i++)
        {
            var spot = new GameObject("Spot" + (i + 1));
            spot.transform.SetParent(spots.transform, false);
            spot.transform.localPosition = new Vector3(i * 2f, 0f, 0f);
        }
        // One customisation button per slot, shown for the connected players.
        var canvas = Ui.Canvas("RoomCanvas");
        for (int i = 1; i <= Slots; i++)
            Ui.Button("LobbyButton" + i, canvas.transform, "Player " + i).gameObject.AddComponent<LobbyButton>().playerIndex = i;
    }

    static NetworkRoomPlayer BuildRoomPlayerPrefab()
    {
        using (Engine.Assets())
        {
            var go = new GameObject("RoomPlayer");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<VoiceChatController>();
            var player = go.AddComponent<LobbyRoomPlayer>();
            var tag = Ui.Canvas("NameTag").gameObject;
            tag.transform.SetParent(go.transform, false);
            Ui.Text("Name", tag.transform);
            Fields.Set(player, "readyImage", Ui.Object("ReadyIcon", tag.transform).AddComponent<RawImage>());
            Fields.Set(player, "voiceImage", Ui.Object("VoiceIcon", tag.transform).AddComponent<RawImage>());
            // Both icons off until the player is ready or speaks.
            foreach (var icon in tag.GetComponentsInChildren<RawImage>()) icon.enabled = false;
            var body = new GameObject("Body");
            body.transform.SetParent(go.transform, false);
            body.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Body")), new Material(Shader.Find("Face")) };
            return player;
        }
    }
}
