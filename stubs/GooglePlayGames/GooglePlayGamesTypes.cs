// Stand-in for the Google Play Games plugin: the types that src's own GPGS declarations reference.
namespace GooglePlayGames.Native.PInvoke
{
    internal sealed class PlatformConfiguration
    {
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        SuccessCached = -1,
        Success = 0,
        SignInRequired = 4,
        NetworkError = 7,
        InternalError = 8,
        Timeout = 15,
        Canceled = 16
    }

    public class PlayerStats
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}
