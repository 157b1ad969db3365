// Stand-in for the Adjust SDK (namespace com.adjust.sdk): the device's Adjust id, which the SDK never has here.
namespace com.adjust.sdk
{
    public class Adjust
    {
        public static string getAdid()
        {
            return null;
        }
    }
}
