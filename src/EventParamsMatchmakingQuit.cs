/// <summary>The parameters of the "matchmaking.quit" analytics event.</summary>
public struct EventParamsMatchmakingQuit
{
    public string battle_type;
    public string matchmaking_time;
    public string reason;
    public string photonError;
}
