/*
 * Tracks dead players on the server. Once their count reaches the number of server connections, it
 * tells every client to show the game-over panel and free the cursor. Start hides the panel, and
 * on non-host instances it also hides the lobby button. The buttons call ReturnToLobby or
 * QuitGame.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameOver : NetworkBehaviour
{
    private NetworkRoomManager networkManager;

    [SerializeField] private Button lobbyButton;
    [SerializeField] private GameObject gameOverPanel;

    /// <summary>
    /// The name list stops one player being counted twice; playerDeadCount changes only together
    /// with it.
    /// </summary>
    private List<string> deadPlayerNames = new();
    private int playerDeadCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        this.networkManager = NetworkManager.singleton as NetworkRoomManager;

        if (lobbyButton)
        {               
            // Hide the lobby button unless this instance is the host
            if (this.networkManager.isNetworkActive && this.networkManager.mode != NetworkManagerMode.Host)
            {
                lobbyButton.gameObject.SetActive(false);
            }
        }
        else Debug.Log("no lobby button in GameOver");

        if (gameOverPanel)
        {
            gameOverPanel.SetActive(false);
        }
        else Debug.Log("no panel in GameOver");
    }

    public void PlayerDie(string playerName)
    {
        // Acts only on the server and ignores a name already recorded. Example: with three
        // connections, the third distinct name triggers RpcSetGameOver.
        if (isServer && !this.deadPlayerNames.Contains(playerName))
        {
            this.deadPlayerNames.Add(playerName);
            playerDeadCount++;
            Debug.Log("add die " + playerDeadCount.ToString() + "/" + NetworkServer.connections.Count.ToString());

            if (playerDeadCount >= NetworkServer.connections.Count)
            {
                RpcSetGameOver();
            }
        }
    }

    [Server]
    public void PlayerRevive(string playerName)
    {
        // Unknown names are ignored, so the count never drops for a player not recorded as dead.
        if (isServer && this.deadPlayerNames.Contains(playerName))
        {
            this.deadPlayerNames.Remove(playerName);
            playerDeadCount--;
            Debug.Log("remove die");
        }
    }

    [ClientRpc]
    void RpcSetGameOver()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        Debug.Log("gameover");
        if (this.gameOverPanel)
        {
            this.gameOverPanel.SetActive(true);
        }
    }

    public void ReturnToLobby()
    {
        // Asks the server to move every client back to the room scene.
        this.networkManager.ServerChangeScene(this.networkManager.RoomScene);
    }

    public void QuitGame()
    {
        this.networkManager.StopHost();
    }
}
