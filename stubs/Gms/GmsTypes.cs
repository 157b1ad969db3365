// Stand-in for the Google Play Services Java wrappers (Com.Google.Android.Gms): the types that src's own Gms interfaces reference.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status
    {
    }

    public class GoogleApiClient
    {
    }

    public class PendingResult<R> where R : Result
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
    {
        public Com.Google.Android.Gms.Common.Api.Status status;
        public PlayerStats playerStats;

        public Com.Google.Android.Gms.Common.Api.Status getStatus() { return status; }

        public PlayerStats getPlayerStats() { return playerStats; }
    }
}
