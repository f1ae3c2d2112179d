/*
 * Stores objects under a string key made by joining a key array with StringUtil.ToCSV; adding with
 * the same key array again replaces the earlier object. Lookups either list all keys or objects of
 * a given type, or fetch one object by an already built key string.
 */
using System.Collections.Generic;

namespace RALRENOR.Util
{
    /// <summary>
    /// A store of objects with a collection of keys.
    /// Can store them and retrieve them via combinations of keys.
    /// </summary>
    public class KeyObjectStore
    {
        private Dictionary<string, object> m_objects = new Dictionary<string, object>();

        public void Add(object o, object[] keys)
        {
            var keystr = StringUtil.ToCSV(keys);
            m_objects[keystr] = o;
        }

        /// <summary>
        /// Checks with "is", so keys of objects of derived types are included too.
        /// </summary>
        public List<string> GetKeys<T>()
        {
            List<string> ret = new List<string>();
            foreach (KeyValuePair<string, object> kvp in m_objects)
            {
                if (kvp.Value is T)
                {
                    ret.Add(kvp.Key);
                }
            }
            return ret;
        }

        public List<T> GetObjects<T>() where T: class
        {
            List<T> ret = new List<T>();
            foreach (KeyValuePair<string, object> kvp in m_objects)
            {
                var obj = kvp.Value as T;
                if (obj != null)
                {
                    ret.Add(obj);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null both when the key is missing and when the stored object is not a T.
        /// </summary>
        public T GetObject<T>(string key) where T :class
        {
            object o;
            if (m_objects.TryGetValue(key, out o))
            {
                return o as T;
            }
            return null;
        }
    }
}
