using System;
using System.Collections.Generic;
using PlayFab.Internal;
using PlayFab.Json;
using PlayFab.SharedModels;

namespace PlayFab.PlayStreamModels {
    /// <summary>
    /// This event is fired when Title deletes a ScheduledTask
    /// </summary>
    public class TitleDeletedTaskEventData : PlayStreamEventBase {
        public NameIdentifier ScheduledTask; // Basic properties of a ScheduledTask
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is sent when the number of usages of some limited resource reaches some percentage of the quota
    /// </summary>
    public class TitleExceededLimitEventData : PlayStreamEventBase {
        public string LimitId; // The limited resource involved
        public string LimitDisplayName; // Human-friendly name of the limit
        /// <summary>
        /// Nullable, so a missing unit stays null instead of reading as the enum's first member.
        /// </summary>
        public MetricUnit? Unit; // Units being measured
        /// <summary>
        /// Value divided by LimitValue gives the share of the quota used, e.g. Value 80 with
        /// LimitValue 100 is 80 percent. A LimitValue of 0 makes that double division infinite or
        /// NaN.
        /// </summary>
        public double LimitValue; // Maximum allowed value of this resource, in units
        public double Value; // Current consumed value of this resource
        /// <summary>
        /// Values are untyped objects; check each value's runtime type before casting it.
        /// </summary>
        public Dictionary<string, object> Details; // Specific details about how the resource is being consumed
    }

    /// <summary>
    /// This Event is sent when an Error is detected
    /// </summary>
    public class TitleHighErrorRateEventData : PlayStreamEventBase {
        public string GraphUrl; // The url to show a graph for this alert.
        public string AlertEventId; // The Id for this alert event.
        public string API; // The API causing the error to occur.
        public string ErrorCode; // The Error type of the error event.
        public AlertLevel? Level; // The threshold limit for NumEvents (warning, medium, critical).
        public AlertStates? AlertState; // Current Status of this event (unknown, alert, resolved).
    }

    /// <summary>
    /// This event gets fired when Title initiates a password reset to a player
    /// </summary>
    public class TitleInitiatedPlayerPasswordResetEventData : PlayStreamEventBase {
        public string PlayerId; // PlayFabId of the Player account.
        public string PlayerRecoveryEmailAddress; // Email address of the player's recovery email.
        public string PasswordResetId; // Id of the reset, used to match with Player's event.
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is sent when one of a Title's limits is changed, or a request to change the limit is approved or denied
    /// </summary>
    public class TitleLimitChangedEventData : PlayStreamEventBase {
        public string LimitId; // The limited resource involved
        public string LimitDisplayName; // Human-friendly name of the limit
        public MetricUnit? Unit; // Units of measurement of the resource
        public string TransactionId; // The ID of the transaction relating to the previous action
        /// <summary>
        /// Previous price and amount pair with each other, and current price and amount pair with
        /// each other, e.g. PriceUSD 10 with Value 1000 means 1000 units of the resource at that
        /// price. Null means not reported, which differs from 0.
        /// </summary>
        public double? PreviousPriceUSD; // The limit's previous price point in USD
        public double? PreviousValue; // The limit's previous amount per PreviousPriceUSD
        public double? PriceUSD; // The price point of this limit in USD
        public double? Value; // The amount of the resource per PriceUSD
    }

    /// <summary>
    /// This is fired when a title's game build is modified
    /// </summary>
    public class TitleModifiedGameBuildEventData : PlayStreamEventBase {
        public string BuildId; // The id of the build
        public List<Region> Regions; // The list of regions this build is available in
        /// <summary>
        /// Plain ints, so an unset count reads as 0.
        /// </summary>
        public int MinFreeGameSlots; // The minimum amount of game slots to be kept free at any time.
        public int MaxGamesPerHost; // The maximum number of games to have on a single game host.
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event gets fired when a news item is updated
    /// </summary>
    public class TitleNewsUpdatedEventData : PlayStreamEventBase {
        public string NewsId; // The Unique Id of the news to update
        public string NewsTitle; // The Title of the news to update
        /// <summary>
        /// Not nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated; // The original date for the creation of this news
        public NewsStatus? Status; // Current status of news. Options are draft, active, and deleted
    }

    /// <summary>
    /// This event gets fired when Title is making changes to their Api permissions policy
    /// </summary>
    public class TitlePermissionsPolicyChangedEventData : PlayStreamEventBase {
        public string PolicyName; // Name of the policy that is being modified
        public string NewPolicy; // Full text of the new policy
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event gets fired when Title publishes a version of uploaded Cloudscript
    /// </summary>
    public class TitlePublishedCloudScriptEventData : PlayStreamEventBase {
        public int Revision; // Version of the uploaded Cloudscript that was published
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is sent when a Title requests a change to one of its enforced limits
    /// </summary>
    public class TitleRequestedLimitChangeEventData : PlayStreamEventBase {
        public string LimitId; // The limited resource involved
        public string LimitDisplayName; // Human-friendly name of the limit
        public MetricUnit? Unit; // Units of measurement of the resource
        public string TransactionId; // The ID of the transaction relating to this action
        /// <summary>
        /// When there is no level this holds 'enforced' rather than null, so test for that string
        /// instead of null; the same applies to LevelName.
        /// </summary>
        public string PreviousLevelName; // The PreviousLevelName of this transaction, 'enforced' if none
        public double? PreviousPriceUSD; // The limit's previous price point in USD
        public double? PreviousValue; // The limit's previous amount per PreviousPriceUSD
        public string LevelName; // The LevelName of this transaction, 'enforced' if none
        public double? PriceUSD; // The price point of this limit in USD
        public double? Value; // The amount of the resource per PriceUSD
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is fired when a cloud script that a Title has scheduled is executed
    /// </summary>
    public class TitleScheduledCloudScriptExecutedEventData : PlayStreamEventBase {
        /// <summary>
        /// This is NameId, not the NameIdentifier used by the other task events; the two have the
        /// same fields but are distinct types and cannot be assigned to each other.
        /// </summary>
        public NameId ScheduledTask; // Details about the task that has been executed
        public string FunctionName; // Name of the function that is executed by the Task
        public ExecuteCloudScriptResult CloudScriptExecutionResult; // Output from CloudScript used to generate the results sent to the custom event
    }

    /// <summary>
    /// This event gets fired when Title updates/deletes a secret key
    /// </summary>
    public class TitleSecretKeyEventData : PlayStreamEventBase {
        public string SecretKeyId; // Key id of the secret
        public string SecretKeyName; // Key name of the secret
        /// <summary>
        /// Disabled and Deleted are nullable; null means the state was not reported, which differs
        /// from false.
        /// </summary>
        public bool? Disabled; // Status of the secret key
        public DateTime? ExpiryDate; // Expiry date of the secret key
        public bool? Deleted; // Indicates if the secret has been deleted
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is fired when a timer created by the Title starts executing
    /// </summary>
    public class TitleStartedTaskEventData : PlayStreamEventBase {
        public NameIdentifier ScheduledTask; // Basic properties of a ScheduledTask
        public string TaskType; // ScheduledTaskType used to create this task
        /// <summary>
        /// Its shape depends on TaskType, so read TaskType before interpreting this object.
        /// </summary>
        public object Parameter; // Parameter to the underlying ScheduledTask execution. Eg. In case of CloudScriptScheduledTask, it would be a CloudScript webhook.
        public string TaskInstanceId; // The id of this particular execution / run of the ScheduledTask
        public string ScheduledByUserId; // The PlayFabId of the user who scheduled this timer
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is sent when a title changes the version of one of its Statistics
    /// </summary>
    public class TitleStatisticVersionChangedEventData : PlayStreamEventBase {
        public string StatisticName; // Statistic name in the newly created version
        /// <summary>
        /// This is uint, while PlayerStatistic.StatisticVersion is int, so copying a value above
        /// int.MaxValue between them needs a checked cast.
        /// </summary>
        public uint StatisticVersion; // Statistic version created
        public StatisticResetIntervalOption? ScheduledResetInterval; // Recurring creation schedule of the statistic version
        public DateTime? ScheduledResetTime; // Next scheduled reset time of the statistic version
    }

    /// <summary>
    /// This event is sent when a title updates or deletes a store
    /// </summary>
    public class TitleStoreUpdatedEventData : PlayStreamEventBase {
        public string CatalogVersion; // Catalog the store belongs to
        public string StoreId; // Unique store id
        /// <summary>
        /// Non-nullable, unlike Deleted on TitleSecretKeyEventData, so false can also mean the
        /// value was never set.
        /// </summary>
        public bool Deleted; // Whether the store was deleted
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }

    /// <summary>
    /// This event is fired when Title updates a ScheduledTask entity
    /// </summary>
    public class TitleUpdatedTaskEventData : PlayStreamEventBase {
        public NameIdentifier ScheduledTask; // Basic properties of a ScheduledTask
        public bool HasRenamed; // If the name of the ScheduledTask is changed
        public string UserId; // The user who initiated the action
        public string DeveloperId; // The PlayFab id of the 3rd party who owns this user, if it exists.
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// Unity's serializer only includes instances of classes nested in other objects when they
    /// carry [Serializable].
    /// </summary>
    [Serializable] public class CouponGrantedInventoryItem {
        public string InstanceId; // Unique instance identifier of item in the player's inventory
        public string ItemId; // Unique identifier for the item in the title's inventory
        public string CatalogVersion; // Catalog version the item belongs to, defaults to catalog's default version.
    }

    /// <summary>
    /// Level is free text rather than an enum, so unexpected level names are not rejected by this
    /// type.
    /// </summary>
    [Serializable] public class LogStatement {
        public string Level; // Optional string logging level: Debug, Info, Warning, Error, or Critical
        public string Message; // Log message recorded, independent of logging level
        public object Data; // Optional serializable JSON object, in whatever format useful for later determining the context of the log
    }

    [Serializable] public class ScriptExecutionError {
        public string Error; // Error code for the error encountered, to allow for client localization
        public string Message; // Specific detail about the error details
        public string StackTrace; // If supplied, where in the executed code the error occurred
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// MemoryConsumedBytes is uint and so tops out at 4,294,967,295 bytes, about 4 GiB.
    /// </summary>
    [Serializable] public class ExecuteCloudScriptResult {
        /// <summary>
        /// Name of the CloudScript function that was executed.
        /// </summary>
        public string FunctionName;
        /// <summary>
        /// Title Revision.
        /// </summary>
        public int Revision;
        /// <summary>
        /// Object returned from the CloudScript
        /// </summary>
        public object FunctionResult;
        /// <summary>
        /// Log statements written out by the CloudScript execution
        /// </summary>
        public List<LogStatement> Logs;
        /// <summary>
        /// Total runtime of the CloudScript execution
        /// </summary>
        public double ExecutionTimeSeconds;
        /// <summary>
        /// Total Processor time consumed by the CloudScript execution
        /// </summary>
        public double ProcessorTimeSeconds;
        /// <summary>
        /// Total memory consumed by the CloudScript execution
        /// </summary>
        public uint MemoryConsumedBytes;
        /// <summary>
        /// Number of PlayFab API requests issued by the CloudScript function
        /// </summary>
        public int APIRequestsIssued;
        /// <summary>
        /// Number of external HTTP requests issued by the CloudScript execution
        /// </summary>
        public int HttpRequestsIssued;
        /// <summary>
        /// Errors generated during the CloudScript execution
        /// </summary>
        public ScriptExecutionError Error;
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// ContinentCode and CountryCode are non-nullable here, unlike EventLocation, so an unset code
    /// reads as the enum's default member rather than null.
    /// </summary>
    [Serializable] public class PlayerLocation {
        public ContinentCode ContinentCode; // The continent where the player is located.
        public CountryCode CountryCode; // The country where the player is located.
        public string City; // The city where the player is located.
        /// <summary>
        /// Latitude and Longitude are nullable; null means no coordinates, which differs from a
        /// point at 0, 0.
        /// </summary>
        public double? Latitude; // The latitude where the player is located.
        public double? Longitude; // The longitude where the player is located.
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class AdCampaignAttribution {
        public string Platform; // The attribution source for this install.
        public string CampaignId; // The attribution campaign identifier.
        /// <summary>
        /// Not nullable, so an unset timestamp reads as DateTime.MinValue.
        /// </summary>
        public DateTime AttributedAt; // The exact timestamp of attribution.
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class PushNotificationRegistration {
        public PushNotificationPlatform? Platform; // Notification service provider for push notifications
        public string NotificationEndpointARN; // ARN for push notifications
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class PlayerLinkedAccount {
        /// <summary>
        /// Authentication platform
        /// </summary>
        public LoginIdentityProvider? Platform;
        /// <summary>
        /// Unique identifier from the authentication platform
        /// </summary>
        public string PlatformUserId;
        /// <summary>
        /// Linked account username
        /// </summary>
        public string Username;
        /// <summary>
        /// Linked account email
        /// </summary>
        public string Email;
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// Statistic value for a particular player
    /// </summary>
    [Serializable] public class PlayerStatistic {
        public string Id; // Unique PlayFab assigned ID for a specific stat, which can (optionally) be included in the definition of a statistic.
        /// <summary>
        /// This is int, while the version-changed event uses uint.
        /// </summary>
        public int StatisticVersion; // Statistic version for which this value applies.
        public int StatisticValue; // Statistic value for the player.
        public string Name; // unique name of the statistic.
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// This has the same fields as NameId; values of one type must be copied field by field into
    /// the other.
    /// </summary>
    [Serializable] public class NameIdentifier {
        public string Name; // Specified name of the ScheduledTask
        public string Id; // System generated unique identifier of the ScheduledTask
    }
}
namespace PlayFab.PlayStreamModels
{
    /// <summary>
    /// All flags are plain bools, so any setting left unset reads as false.
    /// </summary>
    [Serializable] public class APISettings {
        public bool AllowClientToAddVirtualCurrency;
        public bool AllowClientToSubtractVirtualCurrency;
        public bool AllowClientToPostPlayerStatistics;
        public bool AllowClientToStartGames;
        public bool AllowServerToDeleteUsers;
        public bool UseSandboxPayments;
        public bool UseExternalGameServerProvider;
        public bool AllowNonUniquePlayerDisplayNames;
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class EventLocation {
        /// <summary>
        /// These codes are nullable, so a missing code stays null instead of reading as the enum's
        /// default member.
        /// </summary>
        public ContinentCode? ContinentCode; // The continent where the event occurred
        public CountryCode? CountryCode; // The country where the event occurred
        public string City; // The city where the event occurred
        public double? Latitude; // The latitude where the event occurred
        public double? Longitude; // The longitude where the event occurred
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class NameId {
        public string Name; // Specified name of the ScheduledTask
        public string Id; // System generated unique identifier of the ScheduledTask
    }
}
namespace PlayFab.PlayStreamModels
{
    [Serializable] public class PlayStreamEventHistory {
        public string ParentTriggerId; // The triggerId of the first event in the chain
        public string ParentEventId; // The eventId of the event that triggered this event
        /// <summary>
        /// Plain bool, so false can also mean the field was never set.
        /// </summary>
        public bool TriggeredEvents; // True if events were triggered previously in this chain
    }
}
