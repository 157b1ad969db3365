using System.Collections.Generic;
using DravaRio;

/// <summary>The game's analytics events, sent through the DravaRio SDK to all of its trackers.</summary>
public static class MyAnalytics
{
    public static void TrackFtueInGame(int step, string name)
    {
        DravaRioSDK.TrackFtueStep(new Dictionary<string, string>
        {
            { "step_id", step.ToString() },
            { "step_name", name }
        });
    }

    public static void TrackMatchMakingQuit(EventParamsMatchmakingQuit eventParams)
    {
        DravaRioSDK.TrackCustomEvent("matchmaking.quit", new Dictionary<string, string>
        {
            { "battle_type", eventParams.battle_type },
            { "matchmaking_time", eventParams.matchmaking_time },
            { "reason", eventParams.reason },
            { "photon_error", eventParams.photonError }
        });
    }

    public static void TrackIAPStoreOpen(string source)
    {
        DravaRioSDK.TrackIapStore(new Dictionary<string, string> { { "store_source", source } }, false);
    }

    public static void TrackConnect(DravaRioSDK.ConnectedNetworks network)
    {
        // Connecting grants nothing by itself: an empty reward list (the Swrve tracker needs one).
        DravaRioSDK.TrackConnect(new Dictionary<string, string> { { "network", network.ToString().ToLower() } }, new List<EconomyWrapper>());
    }
}
