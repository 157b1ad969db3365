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

    // Only named as a type by src: no stats are ever loaded here.
    public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
    {
        public Com.Google.Android.Gms.Common.Api.Status getStatus() { return null; }

        public PlayerStats getPlayerStats() { return null; }
    }
}
