// Stand-in for the Adjust SDK (namespace com.adjust.sdk): the device's Adjust id, set by the host.
namespace com.adjust.sdk
{
    public class Adjust
    {
        /// <summary>Host extra: the id getAdid answers (null until the SDK has one).</summary>
        public static string adid;

        public static string getAdid()
        {
            return adid;
        }
    }
}
