namespace DravaRio
{
    /// <summary>The outcome of the device registration: how long it took (ms) and the error, if any.</summary>
    public class RegistrationResponse
    {
        public long duration;
        public string error;
        public string message;
    }
}
