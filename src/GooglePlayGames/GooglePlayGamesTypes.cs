/*
 * Internal contracts and enums for a Play Games client. A platform layer builds configuration and
 * token clients, and it fetches player stats through a native API pointer that reports back with a
 * callback. A token client exposes an email, an access token and an ID token, some synchronously
 * and some through callbacks.
 */
using System;

namespace GooglePlayGames
{
    internal interface IClientImpl
    {
        GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration();

        TokenClient CreateTokenClient(string playerId, bool reset);

        /// <summary>
        /// The stats are not returned; they arrive in the callback together with a status code.
        /// </summary>
        void GetPlayerStats(IntPtr apiClientPtr, Action<GooglePlayGames.BasicApi.CommonStatusCodes, GooglePlayGames.BasicApi.PlayerStats> callback);
    }

    /// <summary>
    /// Progress is passed as a double, and the outcome comes back through a bool callback.
    /// </summary>
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);

    internal interface TokenClient
    {
        string GetEmail();

        /// <summary>
        /// Asynchronous overload: the email arrives with a status code instead of being returned,
        /// unlike the overload above.
        /// </summary>
        void GetEmail(Action<GooglePlayGames.BasicApi.CommonStatusCodes, string> callback);

        string GetAccessToken();

        void GetIdToken(string serverClientId, Action<string> idTokenCallback);

        void SetRationale(string rationale);
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork,
        ReadNetworkOnly
    }

    public delegate void InvitationReceivedDelegate(GooglePlayGames.BasicApi.Multiplayer.Invitation invitation, bool shouldAutoAccept);

    /// <summary>
    /// The values start explicitly at 1, so default(LeaderboardCollection), which is 0, matches no
    /// member; the other enums below follow the same pattern.
    /// </summary>
    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }

    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2
    }
}
