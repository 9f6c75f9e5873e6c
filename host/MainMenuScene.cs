// The "MainMenu" scene: the network manager object that outlives it, the camera, and the menu canvas with
// MainMenuManager's panels, buttons, save slots, server list, connection error box and credits.
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainMenuScene
{
    public const int Port = 27540;

    public static void Build()
    {
        BuildNetworkManager();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The settings panel's objects are made before the canvas they are moved to below, so their scripts start
        // before the menu's, which hides the panel: the saved settings apply when the menu starts.
        var holder = new GameObject("SettingsHolder").transform;
        var settingsPanel = SettingsPanel.Build(holder, out var backSettingsButton);
        var canvas = Ui.Canvas("Canvas");
        canvas.gameObject.AddComponent<CanvasCameraAssigner>();
        var menu = canvas.gameObject.AddComponent<MainMenuManager>();
        Fields.Set(menu, "eventRef", new EventReference { Path = "event:/Music/MainMenu" });

        // The main panel and its buttons.
        menu.mainMenuPanel = Ui.Panel("MainMenuPanel", canvas.transform);
        var main = menu.mainMenuPanel.transform;
        menu.hostMenu = Ui.Button("HostButton", main, "Host");
        menu.joinMenu = Ui.Button("JoinButton", main, "Join", menu.OnJoinMenuClicked);
        menu.settingsMenu = Ui.Button("SettingsButton", main, "Settings", menu.OnSettingsMenuClicked);
        menu.creditsMenu = Ui.Button("CreditsButton", main, "Credits", menu.OnCreditsMenuClicked);
        menu.leaveMenu = Ui.Button("LeaveButton", main, "Leave", menu.OnLeaveMenuClicked);

        // Host: the save slots.
        menu.hostPanel = Ui.Panel("HostPanel", canvas.transform);
        var host = menu.hostPanel.transform;
        menu.hostMenu.onClick.AddListener(() => { menu.OnPanel(menu.hostPanel); menu.OffPanel(menu.mainMenuPanel); });
        menu.backHostButton = Ui.Button("BackHostButton", host, "Back", menu.OnBackClicked);
        menu.hostPanelArrow = Ui.Image("HostArrow", menu.backHostButton.transform);
        menu.hostPanelUnderligne = Ui.Image("HostUnderline", menu.backHostButton.transform);
        menu.newHostButton = Ui.Button("NewSaveButton", host, "New", menu.OnNewSaveClicked);
        menu.newPanelArrow = Ui.Image("NewArrow", menu.newHostButton.transform);
        menu.newPanelUnderligne = Ui.Image("NewUnderline", menu.newHostButton.transform);
        var saves = Ui.Object("Saves", host);
        saves.AddComponent<ScrollRect>().content = (RectTransform)saves.transform;
        menu.contentSaves = Ui.Object("SavesContent", saves.transform);
        menu.contentSaves.AddComponent<GridLayoutGroup>().cellSize = new Vector2(300f, 200f);
        menu.contentSaves.AddComponent<CurvedGridLayoutCorrector>();
        BuildSavePrefabs(menu);

        // Join: the found servers and the direct connection.
        menu.joinPanel = Ui.Panel("JoinPanel", canvas.transform);
        var join = menu.joinPanel.transform;
        menu.backJoinButton = Ui.Button("BackJoinButton", join, "Back", menu.OnBackClicked);
        menu.refreshJoinButton = Ui.Button("RefreshButton", join, "Refresh", menu.OnRefreshClicked);
        menu.joinInput = Ui.InputField("AddressField", join);
        menu.joinDirectConnect = Ui.Button("DirectConnectButton", join, "Connect", menu.OnDirectConnectClicked);
        menu.searchingText = Ui.Text("SearchingText", join, "Searching for games...");
        var servers = Ui.Object("Servers", join);
        servers.AddComponent<ScrollRect>().content = (RectTransform)servers.transform;
        menu.contentServeur = Ui.Object("ServersContent", servers.transform);
        menu.contentServeur.AddComponent<VerticalLayoutGroup>();
        menu.prefabServeur = BuildServerRowPrefab();

        (menu.settingsPanel, menu.backSettingsButton) = (settingsPanel, backSettingsButton);
        while (holder.childCount > 0) holder.GetChild(0).SetParent(canvas.transform, false);
        Object.DestroyImmediate(holder.gameObject);
        menu.backSettingsButton.onClick.AddListener(menu.OnBackClicked);

        // Credits scroll up and go back to the main panel once past.
        menu.creditsPanel = Ui.Panel("CreditsPanel", canvas.transform);
        ((RectTransform)menu.creditsPanel.transform).sizeDelta = new Vector2(1920f, 1080f);
        var credits = menu.creditsPanel.AddComponent<CreditsMenu>();
        var content = Ui.Text("CreditsContent", menu.creditsPanel.transform, "Made by the crew.\nThanks for playing!").rectTransform;
        content.sizeDelta = new Vector2(800f, 400f);
        Fields.Set(credits, "creditsContent", content);
        menu.backCreditsButton = Ui.Button("BackCreditsButton", menu.creditsPanel.transform, "Back", menu.OnBackClicked);

        // The emblem editor, opened from the main panel.
        var emblemEditor = EmblemEditorPanel.Build(menu.mainMenuPanel);
        Ui.Button("EmblemButton", main, "Emblem", () => { menu.OnPanel(emblemEditor); menu.OffPanel(menu.mainMenuPanel); });

        // The connection error box.
        menu.connectionError = Ui.Panel("ConnectionError", canvas.transform, false);
        menu.connectionErrorText = Ui.Text("ConnectionErrorText", menu.connectionError.transform).gameObject;
        menu.connectionErrorButton = Ui.Button("ConnectionErrorOk", menu.connectionError.transform, "OK", menu.OnBackClicked);
    }

    // The network manager lives on across scenes (its Awake keeps it), so it is made first, before the
    // menu that looks for its transport.
    static void BuildNetworkManager()
    {
        var go = new GameObject("NetworkManager");
        var transport = go.AddComponent<InProcessTransport>();
        transport.port = Port;
        var authenticator = go.AddComponent<LobbyAuthenticator>();
        var discovery = go.AddComponent<LobbyDiscovery>();
        discovery.OnServerRemoved = new Mirror.Discovery.ServerFoundUnityEvent<DiscoveryResponse>();
        // The menu of the moment gets what discovery finds.
        discovery.OnServerFound.AddListener(r => Object.FindFirstObjectByType<MainMenuManager>()?.OnServerDiscovered(r));
        discovery.OnServerRemoved.AddListener(r => Object.FindFirstObjectByType<MainMenuManager>()?.OnServerTimeout(r));
        discovery.OnServerFound.AddListener(go.AddComponent<LobbyDiscoveryDebugHUD>().OnDiscoveredServer);
        var manager = go.AddComponent<LobbyRoomManager>();
        manager.transport = transport;
        manager.authenticator = authenticator;
        manager.maxConnections = 4;
        manager.offlineScene = Scenes.MainMenu;
        manager.onlineScene = Scenes.Room;
        manager.RoomScene = Scenes.Room;
        manager.GameplayScene = Scenes.Game;
        manager.showRoomGUI = true;
        RoomScene.SetUp(manager);
        GameScene.SetUp(manager);
    }

    // A save slot: its "BackSave" with the texts the menu fills; its delete and host buttons are
    // named after it by the menu (Delete_1, Host_1).
    static void BuildSavePrefabs(MainMenuManager menu)
    {
        using (Engine.Assets())
        {
            menu.prefabSave = Ui.Object("Save", null);
            var back = Ui.Object("BackSave", menu.prefabSave.transform);
            foreach (var name in new[] { "SaveName", "PlayTimeLeftTextEmpty", "BestiarityLeftTextEmpty", "LastSavedLeftTextEmpty" })
                Ui.Text(name, back.transform);
            menu.prefabDelete = Ui.Button("Delete", null, "Delete").gameObject;
            menu.prefabHost = Ui.Button("HostSave", null, "Host").gameObject;
        }
    }

    static GameObject BuildServerRowPrefab()
    {
        using (Engine.Assets())
        {
            var row = Ui.Object("ServerRow", null);
            var item = row.AddComponent<ServeurItem>();
            Fields.Set(item, "serverNameText", Ui.Text("ServerName", row.transform));
            Fields.Set(item, "playerListText", Ui.Text("PlayerList", row.transform));
            Fields.Set(item, "playerCountText", Ui.Text("PlayerCount", row.transform));
            Ui.Button("JoinServerButton", row.transform, "Join");
            return row;
        }
    }
}
