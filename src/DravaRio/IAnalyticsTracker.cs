/*
 * The interface fixes the calls a backend must answer: app focus, player properties and event
 * tracking. Event data is passed as string-to-string dictionaries.
 */
using System.Collections.Generic;

namespace DravaRio
{
    /// <summary>One analytics backend; DravaRioSDK sends every event to each of its trackers.</summary>
    public interface IAnalyticsTracker
    {
        void OnApplicationFocus(bool focus);
        void SetPlayerProperty(string propName, string propValue);
        void TrackAppStart(string playerId, Dictionary<string, string> commonData);
        void TrackFtueStep(Dictionary<string, string> customData);
        /// <summary>
        /// The rewards come as a separate typed list, alongside the string data.
        /// </summary>
        void TrackConnect(Dictionary<string, string> customData, List<EconomyWrapper> rewards);
        void TrackUserPropertyUpdate();
        void TrackIapStore(Dictionary<string, string> customData, bool isCloseAction);
        void TrackCustomEvent(string eventName, Dictionary<string, string> customData);
    }
}
