// Stand-in for AWS Mobile Analytics for Unity (namespace Amazon.MobileAnalytics.MobileAnalyticsManager): a manager per app id that records sessions and events.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public class MobileAnalyticsManager
    {
        static readonly Dictionary<string, MobileAnalyticsManager> instances = new Dictionary<string, MobileAnalyticsManager>();

        /// <summary>Host extra: every event recorded, in order.</summary>
        public readonly List<IEvent> RecordedEvents = new List<IEvent>();

        /// <summary>Host extra: false while the session is paused.</summary>
        public bool SessionActive { get; private set; } = true;

        /// <summary>
        /// Credentials and region are ignored, and a null app id shares the empty id's manager. The
        /// AWS SDK uses the credentials and region to send the events to the service.
        /// </summary>
        public static MobileAnalyticsManager GetOrCreateInstance(string appId, AWSCredentials credential, RegionEndpoint regionEndpoint)
        {
            MobileAnalyticsManager manager;
            if (!instances.TryGetValue(appId ?? string.Empty, out manager))
            {
                manager = new MobileAnalyticsManager();
                instances[appId ?? string.Empty] = manager;
            }
            return manager;
        }

        public void ResumeSession()
        {
            SessionActive = true;
        }

        public void PauseSession()
        {
            SessionActive = false;
        }

        /// <summary>
        /// Events only pile up in RecordedEvents. The SDK queues them for delivery instead.
        /// </summary>
        public void RecordEvent(IEvent evt)
        {
            RecordedEvents.Add(evt);
        }
    }

    public interface IEvent
    {
        void AddAttribute(string attributeName, string attributeValue);
        void AddGlobalAttribute(string attributeName, string attributeValue);
    }

    public class CustomEvent : IEvent
    {
        /// <summary>Host extra: the event's attributes, global ones included.</summary>
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public CustomEvent(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; private set; }

        public void AddAttribute(string attributeName, string attributeValue)
        {
            Attributes[attributeName] = attributeValue;
        }

        public void AddGlobalAttribute(string attributeName, string attributeValue)
        {
            AddAttribute(attributeName, attributeValue);
        }

        public override string ToString()
        {
            return EventType;
        }
    }

    public class MonetizationEvent : CustomEvent
    {
        public MonetizationEvent() : base("_monetization.purchase")
        {
        }

        public int? Quantity { get; set; }
        public double? ItemPrice { get; set; }
        public string ProductId { get; set; }
        public string Store { get; set; }
        public string TransactionId { get; set; }
        public string Currency { get; set; }
    }
}
