/*
 * Runs a name-and-version handshake for the lobby before Mirror admits a connection. The client
 * sends its chosen name and build version. The server checks the version first, then the name:
 * empty, too long, bad characters, or already used by a room slot. It answers with a coded
 * response and then either accepts the connection or rejects it. A rejected connection goes into a
 * pending set, so any further requests from it are ignored until a delayed disconnect has run. On
 * the client, a failed response is stored in LastErrorResponse and passed to OnClientAuthRejected
 * before the client is rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Mirror;

// Reference: https://mirror-networking.gitbook.io/docs/manual/components/network-manager/network-authenticators

public class LobbyAuthenticator : NetworkAuthenticator
{
    /// <summary>
    /// Client-side source of the name sent in the request; it must be non-null when
    /// OnClientAuthenticate runs, because that method reads authData.playerUsername.
    /// </summary>
    [HideInInspector]
    public PlayerAuthData authData;

    /// <summary>
    /// Upper bound on name length, checked with Length &gt; 16, so a 16-character name passes and a
    /// 17-character name is rejected.
    /// </summary>
    public static readonly byte MAX_NAME_LENGTH = 16;

    /// <summary>
    /// Holds connections that have already been sent a rejection; it is emptied for each connection
    /// one frame after ServerReject in DelayedDisconnect.
    /// </summary>
    readonly HashSet<NetworkConnectionToClient> connectionsPendingDisconnect = new HashSet<NetworkConnectionToClient>();
    public Action<AuthResponseMessage> OnClientAuthRejected;
    /// <summary>
    /// Reset to default at each authentication attempt, so a code of 0 (no named AuthCodes member)
    /// means no rejection has been received since then.
    /// </summary>
    public static AuthResponseMessage LastErrorResponse { get; private set; }

    public struct AuthRequestMessage : NetworkMessage
    {
        public string authPlayerUsername;
        public string authGameVersion;
    }

    /// <summary>
    /// Values after WRONG_VERSION count up implicitly, so NAME_EMPTY is 3 and GENERIC is 8; the
    /// byte underlying type keeps the code one byte on the wire.
    /// </summary>
    public enum AuthCodes : byte
    {
        SUCCESS = 1,
        WRONG_VERSION = 2,
        NAME_EMPTY,
        NAME_TOO_LONG,
        NAME_NOT_ALNUM,
        NAME_TAKEN,
        HOST_KICKED,
        GENERIC,
    }

    public struct AuthResponseMessage : NetworkMessage
    {
        public AuthCodes code;
        public string message;
    }
    
    // Server ------------------------------------------------------

    public override void OnStartServer() =>
        NetworkServer.RegisterHandler<AuthRequestMessage>(OnAuthRequestMessage, false);

    /// <summary>
    /// OnStartServer registers the handler with false, so connections that are not yet
    /// authenticated can reach it; this removes that handler when the server stops.
    /// </summary>
    public override void OnStopServer() =>
        NetworkServer.UnregisterHandler<AuthRequestMessage>();

    /// <summary>
    /// Checks run in a fixed order and only the first failure is reported. For example, a client on
    /// another build gets WRONG_VERSION even if its name is empty. Only a name that passes every
    /// check is stored on the connection and accepted.
    /// </summary>
    public void OnAuthRequestMessage(NetworkConnectionToClient conn, AuthRequestMessage msg)
    {
        // Drops repeat requests from a connection that is already waiting out its delayed
        // disconnect, so it cannot be answered or accepted twice.
        if (connectionsPendingDisconnect.Contains(conn))
            return;

        AuthResponseMessage authResponseMessage;
        
        if (!msg.authGameVersion.Equals(Application.version))
        {
            authResponseMessage = new AuthResponseMessage
            {
                code = AuthCodes.WRONG_VERSION,
                message = "Server and Client are not on the same version.",
            };
            
            RejectClientConnection(conn, authResponseMessage);
            return;
        }
        
        if (string.IsNullOrEmpty(msg.authPlayerUsername))
        {
            authResponseMessage = new AuthResponseMessage
            {
                code = AuthCodes.NAME_EMPTY,
                message = "Invalid player name.",
            };
            
            RejectClientConnection(conn, authResponseMessage);
        }
        else if (msg.authPlayerUsername.Length > MAX_NAME_LENGTH)
        {
            authResponseMessage = new AuthResponseMessage
            {
                code = AuthCodes.NAME_TOO_LONG,
                message = "Player name too long.",
            };
            
            RejectClientConnection(conn, authResponseMessage);
        }
        else if (!IsAlphaNumeric(msg.authPlayerUsername))
        {
            authResponseMessage = new AuthResponseMessage
            {
                code = AuthCodes.NAME_NOT_ALNUM,
                message = "Player name must be alphanumeric.",
            };
            
            RejectClientConnection(conn, authResponseMessage);
        }
        else
        {
            // Compares the request name with every occupied room slot, case-sensitively, casting
            // each slot to LobbyRoomPlayer.
            foreach (NetworkRoomPlayer rPlayer in LobbyRoomManager.singleton.roomSlots)
            {
                if ((rPlayer as LobbyRoomPlayer).PlayerName.Equals(msg.authPlayerUsername))
                {
                    authResponseMessage = new AuthResponseMessage
                    {
                        code = AuthCodes.NAME_TAKEN,
                        message = "Player name already taken.",
                    };
                    
                    RejectClientConnection(conn, authResponseMessage);
                    return;
                }
            }
            
            // Success
            authResponseMessage = new AuthResponseMessage
            {
                code = AuthCodes.SUCCESS,
                message = "Success",
            };
            
            // The server-side player data is attached to the connection before ServerAccept, with
            // the validated name and a newly randomised colour.
            conn.authenticationData = new PlayerAuthData(msg.authPlayerUsername);

            // The success response is sent before ServerAccept, the same send-then-change order
            // used for rejections.
            conn.Send(authResponseMessage);
            
            ServerAccept(conn);
        }
    }
    
    public void RejectClientConnection(NetworkConnectionToClient conn, AuthResponseMessage message)
    {
        // Marks the connection first, so a second request arriving during the one-second wait
        // returns early in OnAuthRequestMessage.
        connectionsPendingDisconnect.Add(conn);

        // We must send Message before we mark Unauthenticated - otherwise it won't send
        conn.Send(message);

        // This must be set afterwards
        conn.isAuthenticated = false;

        // Disconnect after 1 second so that response message gets delivered
        StartCoroutine(DelayedDisconnect(conn, 1f));
    }

    bool IsAlphaNumeric(string strToCheck)
    {
        // Matches only strings made of ASCII letters, digits, whitespace and commas; the empty
        // string also matches, but empty names are rejected earlier.
        Regex rg = new Regex(@"^[a-zA-Z0-9\s,]*$");
        return rg.IsMatch(strToCheck);
    }

    /// <summary>
    /// Waits the given seconds, rejects the connection, then waits one more frame before clearing
    /// it from the pending set.
    /// </summary>
    IEnumerator DelayedDisconnect(NetworkConnectionToClient conn, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        ServerReject(conn);
        yield return null;
        connectionsPendingDisconnect.Remove(conn);
    }
    
    // Client ------------------------------------------------------
    
    public override void OnStartClient() =>
        NetworkClient.RegisterHandler<AuthResponseMessage>(OnAuthResponseMessage, false);

    public override void OnStopClient() =>
        NetworkClient.UnregisterHandler<AuthResponseMessage>();

    /// <summary>
    /// Clears any previous error before sending, so LastErrorResponse only ever describes the
    /// current attempt.
    /// </summary>
    public override void OnClientAuthenticate()
    {
        LastErrorResponse = default(AuthResponseMessage);
        
        AuthRequestMessage authRequestMessage = new AuthRequestMessage
        {
            authPlayerUsername = authData.playerUsername,
            authGameVersion = Application.version,
        };

        NetworkClient.Send(authRequestMessage);
    }

    /// <summary>
    /// On failure, the response is stored and the callback is invoked before ClientReject, so
    /// listeners see the error while the client is still connected.
    /// </summary>
    public void OnAuthResponseMessage(AuthResponseMessage msg)
    {
        if (msg.code == AuthCodes.SUCCESS)
        {
            Debug.Log("Joining Lobby...");

            ClientAccept();
        }
        else
        {
            Debug.LogError($"Authentication Response: {msg.code}, {msg.message}");

            LastErrorResponse = msg;
            
            // Disconnect the client and signal authentication failed
            OnClientAuthRejected?.Invoke(msg);
            ClientReject();
        }
    }
    
    // End ------------------------------------------------------
    
    public class PlayerAuthData
    {
        public string playerUsername;
        public Color color;

        /// <summary>
        /// Default data used when no name is supplied: a fixed placeholder name and red.
        /// </summary>
        public PlayerAuthData()
        {
            playerUsername = "Unnamed Player";
            color = Color.red;
        }
        
        public PlayerAuthData(string playerUsername)
        {
            this.playerUsername = playerUsername;
            // Picks a random hue at full saturation; each accepted player gets its own random
            // colour.
            color = Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 1f, 4f);
        }
    }
}
