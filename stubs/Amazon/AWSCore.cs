// Stand-in for the AWS SDK for Unity core (namespaces Amazon, Amazon.Runtime, Amazon.CognitoIdentity): initializer, logging config, region, credentials.
using UnityEngine;

namespace Amazon
{
    public static class UnityInitializer
    {
        // The SDK would run its main-thread work from this object; the stand-in has none.
        public static void AttachToGameObject(GameObject gameObject) { }
    }

    public enum LoggingOptions { None, UnityLogger }

    public enum LogMetricsFormatOption { Standard, JSON }

    public enum ResponseLoggingOption { Never, OnError, Always }

    public class LoggingConfig
    {
        public LoggingOptions LogTo { get; set; }
        public bool LogMetrics { get; set; }
        public LogMetricsFormatOption LogMetricsFormat { get; set; }
        public ResponseLoggingOption LogResponses { get; set; }
    }

    public static class AWSConfigs
    {
        static readonly LoggingConfig loggingConfig = new LoggingConfig();

        public static LoggingConfig LoggingConfig { get { return loggingConfig; } }
    }

    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { }
    }
}
