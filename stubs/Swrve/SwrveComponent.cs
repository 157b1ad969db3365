// Stand-in for the Swrve Unity SDK (global namespace): the SDK component, its config and an SDK that records what it is sent.
using System.Collections.Generic;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance;

    public SwrveConfig Config = new SwrveConfig();

    public SwrveSDK SDK { get; private set; }

    /// <summary>Host extra: the app id passed to Init (0 before it).</summary>
    public int AppId { get; private set; }

    void Awake()
    {
        Instance = this;
        SDK = new SwrveSDK();
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Init(int appId, string apiKey)
    {
        AppId = appId;
        SDK.UserId = Config.UserId;
    }
}

public class SwrveConfig
{
    public string UserId;
    public bool PushNotificationEnabled;
    public HashSet<string> PushNotificationEvents;
    public bool AutoDownloadCampaignsAndResources;
    public bool LocationEnabled;
    public string GCMSenderId;
    public string GCMPushNotificationTitle;
    public bool LogGoogleAdvertisingId;
    public bool LogAndroidId;
}

public class IapRewards
{
    /// <summary>Currency name to amount.</summary>
    public readonly Dictionary<string, long> currencies = new Dictionary<string, long>();

    public void AddCurrency(string currencyName, long amount)
    {
        currencies[currencyName] = amount;
    }
}
