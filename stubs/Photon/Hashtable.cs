// Stand-in for the ExitGames Photon client library (Photon3Unity3D): the Hashtable used for room and
// player properties, and the DebugLevel that listeners receive.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Properties table: a Dictionary of object keys whose indexer yields null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }

        public object Clone()
        {
            Hashtable copy = new Hashtable(Count);
            foreach (KeyValuePair<object, object> pair in this)
            {
                copy.Add(pair.Key, pair.Value);
            }
            return copy;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<object, object> pair in this)
            {
                parts.Add("(" + (pair.Key == null ? "null" : pair.Key.GetType().Name) + ")" + pair.Key + "=(" +
                          (pair.Value == null ? "null" : pair.Value.GetType().Name) + ")" + pair.Value);
            }
            return "{" + string.Join(", ", parts.ToArray()) + "}";
        }
    }

    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }
}
