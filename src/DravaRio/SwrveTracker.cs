/*
 * Forwards the game's analytics calls to the Swrve SDK through SwrveComponent.Instance. On
 * construction the tracker subscribes to DravaRioSDK's device-registration event and keeps the
 * first response. TrackAppStart configures and initializes Swrve, sends queued player properties,
 * and fills _globalAttributes; it also reports the registration error and duration if a response
 * has arrived by then. Most Track methods merge _globalAttributes into their payload, send a named
 * event, and then report reward currencies with separate CurrencyGiven or Purchase calls. Until
 * TrackAppStart runs, _globalAttributes is empty, so earlier events carry no global attributes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio
{
	public class SwrveTracker : IAnalyticsTracker 
	{
        /// <summary>
        /// Stays null if TrackAppStart runs before registration completes; in that case neither the
        /// error.registration event nor registration_duration is sent.
        /// </summary>
        RegistrationResponse _deviceRegistrationResponse;
		/// <summary>
		/// Filled in TrackAppStart and merged into most event payloads; because the merge
		/// overwrites matching keys, a caller's own "player_id" or "tpdid" is replaced by the
		/// global value.
		/// </summary>
		Dictionary<string, string> _globalAttributes = new Dictionary<string, string>();

		public SwrveTracker ()
        {
            // The handler unsubscribes itself, so only the first registration response is ever
            // stored.
            DravaRioSDK.OnDeviceRegistrationComplete += OnDeviceRegistrationComplete;
        }

        public void OnDeviceRegistrationComplete(RegistrationResponse regResponse)
        {
            _deviceRegistrationResponse = regResponse;
            // Unsubscribing here stops a later registration response from overwriting the one
            // already captured.
            DravaRioSDK.OnDeviceRegistrationComplete -= OnDeviceRegistrationComplete;
        }

        public void OnApplicationFocus(bool focus)
		{
            // Intentionally blank. Swrve handles tracking the session
            // using native hooks.
        }

        /// <summary>
        /// A new dictionary is built on every read, so total_game_time always carries the current
        /// Time.realtimeSinceStartup rather than a cached value.
        /// </summary>
        private Dictionary<string, string> VolatileProps
        {
            get
            {
                return new Dictionary<string, string>
                    {
                        { "total_game_time", Time.realtimeSinceStartup.ToString() }
                    };
            }
        }

        // Update target dictionary with entries from dictionaries
        private static void EnrichDictionary(ref Dictionary<string, string> targetDictionary, params Dictionary<string, string>[] dictionaries)
        {
            // Sources are applied in order and each key is assigned through the indexer, so later
            // values win: target {a:1} enriched with {a:2, b:3} becomes {a:2, b:3}. The target is
            // changed in place, so the caller's own dictionary gains the entries too. A null
            // target throws NullReferenceException only when a source has at least one entry.
            for (var i = 0; i < dictionaries.Length; i++)
            {
                foreach (var pair in dictionaries[i])
                {
                    targetDictionary[pair.Key] = pair.Value;
                }
            }
        }

        public void EnablePush ()
		{
            // Uses the same event name that TrackAppStart places in Config.PushNotificationEvents.
            SwrveComponent.Instance.SDK.NamedEvent("pushnotifs.enable", null);
        }

        public void SetPlayerProperty (string propName, string propValue)
		{
			// Wraps the single pair in a dictionary because UserUpdate takes a dictionary of
			// attributes.
			Dictionary<string, string> attribs = new Dictionary<string, string> {
				{ propName, propValue }
			};
			SwrveComponent.Instance.SDK.UserUpdate (attribs);
		}

		public void SetPlayerProperties (Dictionary<string, string> playerInfo)
		{
			SwrveComponent.Instance.SDK.UserUpdate (playerInfo);
		}

		public void TrackAppStart (string playerId, Dictionary<string, string> commonData)
		{
			// These attributes are held until the end of the method and sent through UserUpdate
			// just before the app.start event.
			Dictionary<string, string> userAttributes = new Dictionary<string, string>();
			userAttributes["tpdid"] = DravaRioSDK.Instance.Tpdid;
			// bool.ToString gives "True" or "False"; ToLower turns these into "true" or "false".
			userAttributes["test_device"] = DravaRioSDK.Instance.IsTestDevice.ToString().ToLower();
			userAttributes["tp_sdk_version"] = TPSDKVersion.version;
			userAttributes["version_name"] = TPDeviceInfo.GameVersion;
			userAttributes["version_code"] = TPDeviceInfo.GameBuildNumber;

            // Variables set on the SDK that can not be set after init has been called
			SwrveComponent.Instance.Config.UserId = playerId;
            SwrveComponent.Instance.Config.PushNotificationEnabled = true;
            // NOTE! Make sure to set these categories to "Game Event" on the swrve console!
            SwrveComponent.Instance.Config.PushNotificationEvents = new HashSet<string>
            {
                "pushnotifs.enable"
            };
            SwrveComponent.Instance.Config.AutoDownloadCampaignsAndResources = true;
            SwrveComponent.Instance.Config.LocationEnabled = true;
            SwrveComponent.Instance.Config.GCMSenderId = DravaRioSDK.Instance.AppConfig.GCMSenderId;
            SwrveComponent.Instance.Config.GCMPushNotificationTitle = Application.productName;
            // Config fields are only used if we are using Google Play Services.
            SwrveComponent.Instance.Config.LogGoogleAdvertisingId = true;
            SwrveComponent.Instance.Config.LogAndroidId = true;

            SwrveComponent.Instance.Init(
				DravaRioSDK.Instance.AppConfig.SwrveAppId,
				DravaRioSDK.Instance.AppConfig.SwrveApiKey
			);

            // Set only after Init returns, so if Init throws, the flag stays false.
            DravaRioSDK.SwrveInitiaized = true;

			// User attributes that can only be sent *after* SDK init
			// Send any properties that were enqueued in the TPSDK
			var playerProperties = new Dictionary<string, string>();
			// Known property keys are renamed through KnownPropertiesMap; a key missing from the
			// map throws KeyNotFoundException, and Add throws ArgumentException if a custom
			// property has the same name as a mapped known one.
			foreach (var prop in DravaRioSDK.PlayerProperties.knownProperties)
			{
				playerProperties.Add(PlayerProperties.KnownPropertiesMap[prop.Key], prop.Value);
			}
			foreach (var prop in DravaRioSDK.PlayerProperties.customProperties)
			{
				playerProperties.Add(prop.Key, prop.Value);
			}
			SetPlayerProperties(playerProperties);

			// These are auto-sent on every event
			_globalAttributes["tpdid"] = DravaRioSDK.Instance.Tpdid;
			_globalAttributes["test_device"] = DravaRioSDK.Instance.IsTestDevice.ToString().ToLower();
			_globalAttributes["player_id"] = playerId;
			// The advertising ID and Android ID travel with every enriched event, not only with
			// app.start.
			_globalAttributes["gaid"] = TPDeviceInfo.Gaid;
			_globalAttributes["aid"] = TPDeviceInfo.AndroidId;
            _globalAttributes["tp_sdk_version"] = TPSDKVersion.version;

            // Track registration error ( if it exists )
            // This tracker only supports the single _deviceRegistrationResponse
            if(_deviceRegistrationResponse != null && !string.IsNullOrEmpty(_deviceRegistrationResponse.error))
            {
                var res = new Dictionary<string, string>
                {
                    { "device_reg_error", _deviceRegistrationResponse.error }
                };
                // The message is attached only when it is non-empty; the error alone is enough to
                // send the event.
                if(!string.IsNullOrEmpty(_deviceRegistrationResponse.message))
                {
                    res["device_reg_msg"] = _deviceRegistrationResponse.message;
                }
                SwrveComponent.Instance.SDK.NamedEvent("error.registration", res);
            }

            // Any additional custom tracking that our team determines is needed goes here
            Dictionary<string, string> extended = new Dictionary<string, string>();
            // registration_duration appears only if registration completed before app start.
            if (_deviceRegistrationResponse != null)
            {
                extended["registration_duration"] = _deviceRegistrationResponse.duration.ToString();
            }

			// After the merge, extended holds registration_duration, when present, plus the six
			// global attributes.
			EnrichDictionary(ref extended, _globalAttributes);
            
			SwrveComponent.Instance.SDK.UserUpdate (userAttributes);
			SwrveComponent.Instance.SDK.NamedEvent ("app.start", extended);
		}

		public void TrackFtueStep(Dictionary<string, string> customData = null)
		{
			// A null payload is replaced here so the merge has a target; TrackGameProgression,
			// TrackConnect, TrackClaimedReward, TrackIapStore and TrackGameCurrencyChange have no
			// such guard and throw NullReferenceException on null once _globalAttributes has
			// entries.
			if (customData == null)
				customData = new Dictionary<string, string>();
            EnrichDictionary(ref customData, _globalAttributes);
			SwrveComponent.Instance.SDK.NamedEvent ("ftue.step", customData);
		}

		public void TrackFtueCompleted(Dictionary<string, string> customData)
		{
            if (customData == null)
                customData = new Dictionary<string, string>();
            EnrichDictionary(ref customData, _globalAttributes);
			SwrveComponent.Instance.SDK.NamedEvent ("ftue.completed", customData);
		}

		public void TrackGameProgression(Dictionary<string, string> customData)
		{
            EnrichDictionary(ref customData, _globalAttributes);
			SwrveComponent.Instance.SDK.NamedEvent ("game.progress", customData);
		}

		public void TrackConnect(Dictionary<string, string> customData, List<EconomyWrapper> rewards)
		{
            EnrichDictionary(ref customData, _globalAttributes);
			// Log the connect event
			SwrveComponent.Instance.SDK.NamedEvent ("connect", customData);
			// Update currency balances
			foreach (var reward in rewards) {
				// Each reward is reported as its own CurrencyGiven call after the connect event; a
				// null rewards list throws when the loop starts.
				SwrveComponent.Instance.SDK.CurrencyGiven (reward.CurrencyName, reward.Amount);
			}
		}

		public void TrackClaimedReward (List<EconomyWrapper> rewards, Dictionary<string, string> customData)
		{
            EnrichDictionary(ref customData, _globalAttributes);
			SwrveComponent.Instance.SDK.NamedEvent ("reward.claimed", customData);
			foreach (var economyWrapper in rewards) {
				SwrveComponent.Instance.SDK.CurrencyGiven (economyWrapper.CurrencyName, economyWrapper.Amount);
			}
		}

		public void TrackIapStore (Dictionary<string, string> customData, bool isCloseAction)
		{
            EnrichDictionary(ref customData, _globalAttributes);
			// The flag only picks the event name; both branches send the same enriched payload.
			if (isCloseAction) {
				SwrveComponent.Instance.SDK.NamedEvent ("iap.storeclose", customData);
			} else {
				SwrveComponent.Instance.SDK.NamedEvent ("iap.storeopen", customData);
			}
		}

		public void TrackGameCurrencyChange (List<EconomyWrapper> econChange, Dictionary<string, string> customData)
		{
			// Attach additional information to each event
            EnrichDictionary(ref customData, _globalAttributes);
			// Merged after the global attributes, so total_game_time comes from VolatileProps;
			// this is the only method that adds it.
			EnrichDictionary(ref customData, VolatileProps);
			foreach (var wrapper in econChange) {
				// Amounts of exactly zero match neither branch and send nothing. With Amount -50
				// in "gold", the call is Purchase(product_id, "gold", 50, 1).
				if (wrapper.Amount < 0){
					// A negative amount is recorded as a Purchase of quantity 1 that costs
					// -Amount in that currency. customData must contain "product_id", or the
					// lookup throws KeyNotFoundException.
					SwrveComponent.Instance.SDK.Purchase (customData["product_id"], wrapper.CurrencyName, (int)-wrapper.Amount, 1);
				} else if (wrapper.Amount > 0) {
					SwrveComponent.Instance.SDK.CurrencyGiven (wrapper.CurrencyName, wrapper.Amount);
				}
			}
		}

		public void TrackIAP(DravaRioSDK.IapTrackingTypes trackingType, double localRevAmount, string currencyIsoCode, string sku, string receiptPayload, string transactionId, Dictionary<string, string> customData, List<EconomyWrapper> rewards = null)
		{
			// The rewards are collected before the tracking type is checked, so they are built
			// even when the type sends nothing.
			IapRewards iapRewards = new IapRewards();
			if (rewards != null)
			{
				foreach (var rewardWrapper in rewards)
				{
					iapRewards.AddCurrency (rewardWrapper.CurrencyName, rewardWrapper.Amount);
				}
			}
            // PurchaseFailed, VerificationFailed and Test return without sending anything.
            if (trackingType == DravaRioSDK.IapTrackingTypes.PurchaseFailed)
            {
                // Do nothing.
                // Unity analytics sends an event which java didnt. But we use swrve so its fine as is.
            }
            else if (trackingType == DravaRioSDK.IapTrackingTypes.VerificationFailed)
            {
                // Do nothing.
                // Unity analytics sends an event which java didnt. But we use swrve so its fine as is.
            }
            else if (trackingType == DravaRioSDK.IapTrackingTypes.Test)
            {
                // Do nothing
                // Same as PurchaseFailed
            }
            else if (trackingType == DravaRioSDK.IapTrackingTypes.Success)
            {
                // This branch ignores receiptPayload and transactionId and reports through the
                // generic Iap call.
                SwrveComponent.Instance.SDK.Iap(1, sku, localRevAmount, currencyIsoCode, iapRewards);
            }
            else if (trackingType == DravaRioSDK.IapTrackingTypes.SuccessAutoDetermineTestMode)
            {
                // Test devices leave before the receipt is parsed, so no purchase is recorded for
                // them.
                if(DravaRioSDK.Instance.IsTestDevice)
                {
                    return;
                }

                // receiptPayload is parsed with JsonUtility; its json and signature fields are
                // passed to IapGooglePlay, and customData is not used in any branch.
                AndroidReceiptPayload receiptWrapper = JsonUtility.FromJson<AndroidReceiptPayload>(receiptPayload);

                SwrveComponent.Instance.SDK.IapGooglePlay(sku, localRevAmount, currencyIsoCode, iapRewards, receiptWrapper.json, receiptWrapper.signature);
            }
            else
            {
                // Any enum value not handled above throws instead of being ignored.
                throw new Exception("IAP Purhchase Tracking type not supported: " + trackingType.ToString());
            }
		}

		/// <summary>
		/// Empty: CS events are not sent to Swrve.
		/// </summary>
		public void TrackCSEvent(DravaRioSDK.CSEventNames eventType, Dictionary<string, string> customData = null)
		{
		}

		public void TrackUserPropertyUpdate ()
		{
			// Do Nothing -- Swrve queues the updates, and sends them with the next call to NamedEvent
		}

		public void TrackCustomEvent (string eventName, Dictionary<string, string> customData)
		{
			// A null payload is sent as null, so no global attributes are attached to that event.
			if (customData != null) {
                EnrichDictionary(ref customData, _globalAttributes);
			    SwrveComponent.Instance.SDK.NamedEvent (eventName, customData);
			} else {
				SwrveComponent.Instance.SDK.NamedEvent (eventName, null);
			}
		}

		/// <summary>
		/// Empty: app-rating interactions are not reported.
		/// </summary>
		public void TrackAppRatingInteraction (string message)
		{
		}

		public void TrackAttributionChanged(Dictionary<string, string> attributionData)
		{
			// Attribution data is sent as user attributes as-is, with no global attributes merged
			// in.
			SwrveComponent.Instance.SDK.UserUpdate (attributionData);
		}
	}
}
