// Stand-in for ExitGames.Client.Photon (Photon client library): Hashtable and OperationResponse.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        // As in Photon: a missing key reads as null instead of throwing.
        public new object this[object key]
        {
            get { object value; return key != null && TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class OperationResponse { }
}
