/*
 * Holds the SDK version as a compile-time constant that callers embed.
 */
namespace DravaRio
{
    public static class TPSDKVersion
    {
        public const string version = "1.0.0";
    }
}
