using System.Collections.Generic;

namespace DravaRio
{
    /// <summary>One analytics backend; DravaRioSDK sends every event to each of its trackers.</summary>
    public interface IAnalyticsTracker
    {
        void OnDeviceRegistrationComplete(RegistrationResponse regResponse);
        void OnApplicationFocus(bool focus);
        void EnablePush();
        void SetPlayerProperty(string propName, string propValue);
        void SetPlayerProperties(Dictionary<string, string> playerInfo);
        void TrackAppStart(string playerId, Dictionary<string, string> commonData);
        void TrackFtueStep(Dictionary<string, string> customData);
        void TrackFtueCompleted(Dictionary<string, string> customData);
        void TrackGameProgression(Dictionary<string, string> customData);
        void TrackConnect(Dictionary<string, string> customData, List<EconomyWrapper> rewards);
        void TrackUserPropertyUpdate();
        void TrackClaimedReward(List<EconomyWrapper> rewards, Dictionary<string, string> customData);
        void TrackGameCurrencyChange(List<EconomyWrapper> econChange, Dictionary<string, string> customData);
        void TrackIapStore(Dictionary<string, string> customData, bool isCloseAction);
        void TrackIAP(DravaRioSDK.IapTrackingTypes trackingType, double localRevAmount, string currencyIsoCode, string sku,
            string receiptPayload, string transactionId, Dictionary<string, string> customData, List<EconomyWrapper> rewards = null);
        void TrackCSEvent(DravaRioSDK.CSEventNames eventType, Dictionary<string, string> customData = null);
        void TrackCustomEvent(string eventName, Dictionary<string, string> customData);
        void TrackAppRatingInteraction(string message);
        void TrackAttributionChanged(Dictionary<string, string> attributionData);
    }
}
