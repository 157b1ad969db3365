// Stand-in for ExitGames.Client.Photon (Photon client library): Hashtable and OperationResponse.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        // As in Photon: a missing key reads as null instead of throwing.
        public new object this[object key]
        {
            get { object value; return key != null && TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        public object Clone() { var copy = new Hashtable(Count); foreach (var kv in this) copy.Add(kv.Key, kv.Value); return copy; }
    }

    public class OperationResponse { }
}
