using System;
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio
{
    /// <summary>
    /// The publisher SDK: registers the device, starts the analytics trackers and fans every event out to them.
    /// Player properties set before the trackers are initialised are kept and sent with the app start.
    /// </summary>
    public class DravaRioSDK : MonoBehaviour
    {
        public enum IapTrackingTypes
        {
            PurchaseFailed,
            VerificationFailed,
            Test,
            Success,
            SuccessAutoDetermineTestMode
        }

        public enum CSEventNames
        {
            HelpOpened,
            HelpClosed,
            ContactSent
        }

        public enum ConnectedNetworks
        {
            Facebook,
            GooglePlay
        }

        [Serializable]
        public class Configuration
        {
            public bool SandboxMode;
            public string AwsAppId;
            public string AwsIdentityPoolId;
            public string GCMSenderId;
            public int SwrveAppId;
            public string SwrveApiKey;
        }

        const string TpdidKey = "dravario_tpdid";

        public static DravaRioSDK Instance;
        public static PlayerProperties PlayerProperties = new PlayerProperties();
        public static bool SwrveInitiaized;

        /// <summary>One-shot: cleared when the device registration completes, before its handlers run.</summary>
        public static event Action<RegistrationResponse> OnDeviceRegistrationComplete;

        public Configuration AppConfig = new Configuration();

        public string Tpdid { get; private set; }
        public bool IsTestDevice { get; private set; }

        readonly List<IAnalyticsTracker> trackers = new List<IAnalyticsTracker>();
        float awakeTime;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SwrveInitiaized = false;
            awakeTime = Time.realtimeSinceStartup;
            if (SwrveComponent.Instance == null)
                gameObject.AddComponent<SwrveComponent>();
            trackers.Add(new AWSTracker(gameObject));
            trackers.Add(new SwrveTracker());
        }

        void Start()
        {
            RegisterDevice();
            var commonData = new Dictionary<string, string>
            {
                { "version_name", TPDeviceInfo.GameVersion },
                { "platform", Application.platform.ToString() }
            };
            foreach (IAnalyticsTracker tracker in trackers)
                tracker.TrackAppStart(Tpdid, commonData);
        }

        void OnApplicationFocus(bool focus)
        {
            foreach (IAnalyticsTracker tracker in trackers)
                tracker.OnApplicationFocus(focus);
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>The device id is made once per install and kept; sandbox builds count as test devices.</summary>
        void RegisterDevice()
        {
            Tpdid = PlayerPrefs.GetString(TpdidKey);
            if (string.IsNullOrEmpty(Tpdid))
            {
                Tpdid = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(TpdidKey, Tpdid);
                PlayerPrefs.Save();
            }
            IsTestDevice = AppConfig.SandboxMode;

            var response = new RegistrationResponse { duration = (long)((Time.realtimeSinceStartup - awakeTime) * 1000f) };
            Action<RegistrationResponse> handlers = OnDeviceRegistrationComplete;
            OnDeviceRegistrationComplete = null;
            if (handlers != null)
                handlers(response);
        }

        public static void SetPlayerKnownProperty(PlayerProperties.KnownProperties key, string value)
        {
            PlayerProperties.knownProperties[key] = value;
            if (Instance == null || !SwrveInitiaized)
                return;
            foreach (IAnalyticsTracker tracker in Instance.trackers)
            {
                tracker.SetPlayerProperty(PlayerProperties.KnownPropertiesMap[key], value);
                tracker.TrackUserPropertyUpdate();
            }
        }

        public static void TrackFtueStep(Dictionary<string, string> customData)
        {
            if (Instance == null) return;
            foreach (IAnalyticsTracker tracker in Instance.trackers)
                tracker.TrackFtueStep(customData);
        }

        public static void TrackConnect(Dictionary<string, string> customData, List<EconomyWrapper> rewards)
        {
            if (Instance == null) return;
            foreach (IAnalyticsTracker tracker in Instance.trackers)
                tracker.TrackConnect(customData, rewards);
        }

        public static void TrackIapStore(Dictionary<string, string> customData, bool isCloseAction)
        {
            if (Instance == null) return;
            foreach (IAnalyticsTracker tracker in Instance.trackers)
                tracker.TrackIapStore(customData, isCloseAction);
        }

        public static void TrackCustomEvent(string eventName, Dictionary<string, string> customData)
        {
            if (Instance == null) return;
            foreach (IAnalyticsTracker tracker in Instance.trackers)
                tracker.TrackCustomEvent(eventName, customData);
        }
    }
}
