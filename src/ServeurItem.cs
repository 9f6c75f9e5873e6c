/*
 * Shows one discovered server's name, player names and player count in a list entry, and joins
 * that server when the entry's button is clicked. SetServeurInfo stores the DiscoveryResponse that
 * OnJoinButtonClicked later reads for the connection URI, so it must be called before any click.
 * Start and OnDestroy add and remove the click handler on the first Button found among the
 * children.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class ServeurItem : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI serverNameText;
    [SerializeField] private TextMeshProUGUI playerListText;
    [SerializeField] private TextMeshProUGUI playerCountText;

    private DiscoveryResponse serverInfo;

    private void Start()
    {
        GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(OnJoinButtonClicked);
    }

    private void OnDestroy()
    {
        GetComponentInChildren<UnityEngine.UI.Button>().onClick.RemoveListener(OnJoinButtonClicked);
    }

    public void SetServeurInfo(DiscoveryResponse info)
    {
        serverInfo = info;

        if (serverNameText != null)
            serverNameText.text = info.serverName;

        if (playerListText != null)
        {
            string playerNames = string.Join(", ", info.players);
            playerListText.text = playerNames;
        }

        if (playerCountText != null)
        {
            // Current player count over the network manager's connection limit, e.g. 3 names and
            // maxConnections 8 shows "3/8".
            playerCountText.text = $"{info.players.Count}/{NetworkManager.singleton.maxConnections}";
        }
    }

    public DiscoveryResponse GetServerInfo()
    {
        return serverInfo;
    }

    public void OnJoinButtonClicked()
    {
        NetworkManager networkManager = Mirror.NetworkManager.singleton;
        // The saved player name is set as auth data and discovery is stopped before StartClient
        // begins the connection.
        networkManager.GetComponent<LobbyAuthenticator>().authData = new LobbyAuthenticator.PlayerAuthData(SaveManager.Settings.playerName);

        networkManager.GetComponent<LobbyDiscovery>().StopDiscovery();

        NetworkManager.singleton.StartClient(serverInfo.uri);
    }
}
