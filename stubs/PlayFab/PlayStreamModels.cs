// Stand-in for the PlayFab SDK (namespace PlayFab.PlayStreamModels): the base class and enums that src's event models use.
namespace PlayFab.PlayStreamModels
{
    public abstract class PlayStreamEventBase
    {
    }

    public enum MetricUnit { Value, Count, Percent, Milliseconds }

    public enum AlertLevel { Warn, Alert, Critical, Custom }

    public enum AlertStates { Triggered, Recovered, ClearedByUser }

    public enum NewsStatus { None, Unpublished, Published, Archived }

    public enum StatisticResetIntervalOption { Never, Hour, Day, Week, Month }

    public enum PushNotificationPlatform { ApplePushNotificationService, GoogleCloudMessaging }

    public enum LoginIdentityProvider { Unknown, PlayFab, Custom, GameCenter, GooglePlay, Facebook, AndroidDevice }

    public enum ContinentCode { AF, AN, AS, EU, NA, OC, SA }

    /// <summary>
    /// Only ten countries exist here; the PlayFab SDK's CountryCode covers every ISO country.
    /// </summary>
    public enum CountryCode { US, GB, DE, FR, ES, IT, BR, IN, JP, CN }

    public enum Region { USCentral, USEast, EUWest, Singapore, Japan, Brazil, Australia }
}
