using Mirror;

public partial class LobbyRoomManager
{
    // Sent by the server once the boat rebuild is done; clients then close the loading screen.
    public struct LoadingCompleteMessage : NetworkMessage
    {
    }
}
