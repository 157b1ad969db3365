using System;

namespace DravaRio
{
    /// <summary>A Google Play receipt: the purchase data JSON and its signature.</summary>
    [Serializable]
    public class AndroidReceiptPayload
    {
        public string json;
        public string signature;
    }
}
