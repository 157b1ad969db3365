/// <summary>
/// Why the player left a match; kept in NetworkSetup.disconnectReason and sent to analytics by name.
/// </summary>
public enum DisconectReason
{
    noFuel,
    appQuit,
    connectionFail,
    failedConnectPhoton,
    joinRoomFail,
    legionInviteTimeout,
    noMasterResponse,
    noNetworkRoomManager,
    pauseTimeout,
    pauseTimeout2,
    playerLeaveGame
}
