using Mirror;

/// <summary>
/// LAN discovery probe a client broadcasts to find lobbies; it carries no data.
/// </summary>
public struct DiscoveryRequest : NetworkMessage
{
}
