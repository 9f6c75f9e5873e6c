using Mirror;
using ProximityChat;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Room-scene avatar for one connection. Shows name, color, ready and speaking state, and places
/// itself by slot index.
/// </summary>
public class LobbyRoomPlayer : NetworkRoomPlayer
{
    [SerializeField] RawImage readyImage;
    [SerializeField] RawImage voiceImage;

    [SyncVar(hook = nameof(OnAuthDataChanged))]
    LobbyAuthenticator.PlayerAuthData authData;

    /// <summary>
    /// Throws NullReferenceException while authData is null, for example before the SyncVar arrives
    /// or when the connection carried no auth data.
    /// </summary>
    public string PlayerName => authData.playerUsername;

    #region Start & Stop Callbacks

    /// <summary>
    /// This is invoked for NetworkBehaviour objects when they become active on the server.
    /// <para>This could be triggered by NetworkServer.Listen() for objects in the scene, or by NetworkServer.Spawn() for objects that are dynamically created.</para>
    /// <para>This will be called for objects on a "host" as well as for object on a dedicated server.</para>
    /// </summary>
    public override void OnStartServer()
    {
        // NetworkData isn't set yet for this room player, fetch it
        authData = connectionToClient?.authenticationData as LobbyAuthenticator.PlayerAuthData;
    }

    /// <summary>
    /// This is invoked for NetworkBehaviour objects when they become inactive on the server.
    /// </summary>
    public override void OnStopServer()
    {
    }
    /// <summary>
    /// This is invoked for NetworkBehaviour objects when they become active on the client.       
    /// </summary>
    public override void OnStartClient()
    {
        // Add speaking callback
        var controller = GetComponent<VoiceChatController>();
        controller.onSpeakingChanged += OnSpeakingChanged;
    }

    /// <summary>
    /// This is invoked for NetworkBehaviour objects when they become inactive on the client.
    /// </summary>
    public override void OnStopClient()
    {
        // Remove speaking callback
        var controller = GetComponent<VoiceChatController>();
        controller.onSpeakingChanged -= OnSpeakingChanged;

        // Only the server rebuilds button links, so the host refreshes them when a player's object
        // goes away.
        if (!isServer)
            return;

        UpdateButtons();
    }

    /// <summary>
    /// This is invoked on clients when the local player object has been set up.
    /// <para>This happens after OnStartClient(), as it is triggered by an ownership message from the server.</para>
    /// </summary>
    public override void OnStartLocalPlayer()
    {
    }

    /// <summary>
    /// Called when this client gains authority over the object.
    /// </summary>
    public override void OnStartAuthority()
    {
    }

    /// <summary>
    /// Called when this client loses authority over the object.
    /// </summary>
    public override void OnStopAuthority() { }

    /// <summary>
    /// Callback that's rasied on the client when this object is set to the <see cref="NetworkRoomManager.RoomScene">RoomScene</see>
    /// </summary>
    public override void OnClientEnterRoom()
    {
        // Shows the children again that OnClientExitRoom hid.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
        SetPlayerPosition();
        UpdateButtons();
    }

    /// <summary>
    /// Callback that's rasied on the client when this object is no longer the <see cref="NetworkRoomManager.RoomScene">RoomScene</see>
    /// <para>NOTE: This callback also gets raised when returning to the <see cref="NetworkRoomManager">NetworkRoomManager</see> online scene so make sure to check that the state is correct before adding any code that depends on it.</para>
    /// </summary>
    public override void OnClientExitRoom()
    {
        // Prevents disabling of lobby UI objects while the room scene is still active.
        if (Mirror.Utils.IsSceneActive(LobbyRoomManager.singleton.RoomScene))
            return;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Room Client Hooks

    /// <summary>
    /// This is a hook that is invoked on all players when the index of this player changes.
    /// </summary>
    /// <param name="oldIndex">Previous index</param>
    /// <param name="newIndex">New index</param>
    public override void IndexChanged(int oldIndex, int newIndex)
    {
        SetPlayerPosition();
        UpdateButtons();
    }

    /// <summary>
    /// Callback that fires when the authData SyncVar changes.
    /// <para>Updates the object name, the name tag and the player color.</para>
    /// </summary>
    /// <param name="oldData">Old auth data</param>
    /// <param name="newData">New auth data</param>
    private void OnAuthDataChanged(LobbyAuthenticator.PlayerAuthData oldData, LobbyAuthenticator.PlayerAuthData newData)
    {
        name = "Player_Lobby_" + newData.playerUsername;
        var nameTag = GetComponentInChildren<TextMeshProUGUI>();
        if (nameTag != null)
        {
            nameTag.text = newData.playerUsername;
        }
        SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
        if (skin == null) return;
        // Requires the skinned mesh to have at least two materials; index 1 carries the emissive
        // player color.
        Material skinMat = skin.materials[1];

        if (skinMat != null)
            skinMat.SetColor("_Emissive_Color", newData.color);
    }

    private void OnSpeakingChanged(bool newSpeak)
    {
        voiceImage.enabled = newSpeak;
    }

    /// <summary>
    /// This is a hook that is invoked on all players when the client changes the ready state.
    /// </summary>
    /// <param name="oldReadyState">Previous ready state.</param>
    /// <param name="newReadyState">New ready state.</param>
    public override void ReadyStateChanged(bool oldReadyState, bool newReadyState)
    {
        readyImage.enabled = newReadyState;
    }
    #endregion

    void SetPlayerPosition()
    {
        // Throws if no object carries the Respawn tag.
        GameObject respawnSpot = GameObject.FindGameObjectWithTag("Respawn");
        int i = 0;
        // Child i of the Respawn object is the spot for slot i. With fewer than index + 1
        // children, the player keeps its current position.
        foreach (Transform spawnPoint in respawnSpot.transform)
        {
            if (i++ == index)
            {
                transform.position = spawnPoint.position;
                transform.rotation = spawnPoint.rotation;
            }
        }
    }

    /// <summary>
    /// This method iterates through all the <see cref="LobbyButton">LobbyButton</see> and checks their <see cref="LobbyButton.playerIndex">playerIndex</see> against the room slots.
    /// <para>
    /// When they do match, we change the connectionId of <see cref="LobbyButton">LobbyButton</see> to point to the connection client this object has authority for.
    /// </para>
    /// </summary>
    void UpdateButtons()
    {
        if (!isServer)
            return;

        // Inactive buttons are included so that hidden ones can be shown again when players join.
        LobbyButton[] lobbyButtons = FindObjectsByType<LobbyButton>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        int nbPlayersConnected = NetworkServer.connections.Count;

        foreach (LobbyButton lobbyButton in lobbyButtons)
        {
            // playerIndex is 1-based and room indices are 0-based.
            int lobbyIndex = lobbyButton.playerIndex - 1;

            // With 2 connections, buttons with playerIndex 1 and 2 show and 3 hides; playerIndex 0
            // never shows. The host's own connection counts among NetworkServer.connections.
            bool isActive = nbPlayersConnected > lobbyIndex && lobbyButton.playerIndex > 0;
            lobbyButton.gameObject.SetActive(isActive);

            //Establish button to player relationship
            /*
			 * We define all of our customization buttons for each player in the scene. We also disable them as to only relevant buttons are visible.
			 * When a player joins and leaves, we need to change two relationships:
			 * - First, the hidden buttons need to shift to represent the new position of the player's object in the Lobby list.
			 * - Second, every button needs to send commands to the server which player they belong to.
			 *
			 * UpdateButtons is called on each player's object every time a player joins and leaves.
			 * The code in this if statement solves both problems at once.
			 */
            if (isActive)
            {
                NetworkRoomPlayer player = null;
                foreach (NetworkRoomPlayer roomPlayer in LobbyRoomManager.singleton.roomSlots)
                {
                    if (roomPlayer != null && roomPlayer.index == lobbyIndex)
                    {
                        player = roomPlayer;
                        break;
                    }
                }

                if (player != null)
                {
                    // Points the button at the connection owning that slot, so the button's
                    // commands act for that player.
                    lobbyButton.connectionId = player.connectionToClient.connectionId;
                }
            }
        }
    }

    void Update()
    {
        var emitter = GetComponent<StudioVoiceEmitter>();
        SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
        if (emitter == null || skin == null) return;

        float rms = emitter.GetRMS();
        Material mat = skin.materials[1];
        // Mouth frame from voice loudness: up to 0.005 closed, up to 0.3 small, up to 0.5 normal,
        // from 0.7 widest.
        if (rms <= 0.005f) // Still
        {
            mat.SetFloat("_Index_Mounth", 0f);
        }
        else if (rms <= .3f) // Small talk
        {
            mat.SetFloat("_Index_Mounth", 2.5f);
        }
        else if (rms <= 0.5f) // Normal talk
        {
            mat.SetFloat("_Index_Mounth", 3f);
        }
        else if (rms >= 0.7f) // Loud talk
        {
            mat.SetFloat("_Index_Mounth", 3.5f);
        }
    }

    public override void OnGUI()
    {
        if (!showRoomGUI)
            return;

        NetworkRoomManager room = NetworkManager.singleton as NetworkRoomManager;
        if (room)
        {
            if (!room.showRoomGUI)
                return;

            if (!Mirror.Utils.IsSceneActive(room.RoomScene))
                return;

            DrawPlayerReadyState();
            DrawPlayerReadyButton();
        }
    }

    void DrawPlayerReadyState()
    {
        // Each slot gets a 100 px column: index 2 starts at x = 220 and its label shows slot 3.
        GUILayout.BeginArea(new Rect(20f + (index * 100), 200f, 90f, 130));
        GUILayout.Label($"{authData.playerUsername} [{index + 1}]");

        if (readyToBegin)
            GUILayout.Label("Ready");
        else
            GUILayout.Label("Not Ready");

        // The host sees REMOVE for every player but itself (index 0); a server-only instance sees
        // it for all players.
        if (((isServer && index > 0) || isServerOnly))
        {
            if (GUILayout.Button("REMOVE"))
            {
                // This button only shows on the Host for all players other than the Host
                // Host and Players can't remove themselves (stop the client instead)
                // Host can kick a Player this way.
                GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
            }
        }

        GUILayout.EndArea();
    }

    void DrawPlayerReadyButton()
    {
        // The Ready button is drawn only for this client's own room player.
        if (NetworkClient.active && isLocalPlayer)
        {
            // Ready/Cancel button
            GUILayout.BeginArea(new Rect(20f, 300f, 120f, 20f));

            if (readyToBegin)
            {
                if (GUILayout.Button("Cancel"))
                {
                    CmdChangeReadyState(false);
                }
            }
            else
            {
                if (GUILayout.Button("Ready"))
                {
                    CmdChangeReadyState(true);
                }
            }

            GUILayout.EndArea();
        }
    }
}
