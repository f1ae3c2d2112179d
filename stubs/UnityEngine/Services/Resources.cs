// Stand-in for UnityEngine.Resources, ResourceRequest and TextAsset. The game has no asset files here: the start
// (or a test) registers the objects that Resources folders would hold with the driver method Register(path,
// asset); Load finds them by path and type and returns null for anything not registered.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> s_assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        // ---- driver methods (not Unity's) ----

        /// <summary>Makes an object loadable at a Resources path (no extension, '/' between folders), as if the
        /// project had it in a Resources folder. Several objects may share a path if their types differ.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }
            string key = NormalizePath(path);
            List<Object> list;
            if (!s_assets.TryGetValue(key, out list))
            {
                list = new List<Object>();
                s_assets[key] = list;
            }
            if (!list.Contains(asset))
            {
                list.Add(asset);
            }
        }

        // ---- Unity's API ----

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == null)
            {
                throw new ArgumentNullException("systemTypeInstance");
            }
            List<Object> list;
            if (path == null || !s_assets.TryGetValue(NormalizePath(path), out list))
            {
                return null;
            }
            for (int i = 0; i < list.Count; i++)
            {
                Object found = Match(list[i], systemTypeInstance);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        /// <summary>Looks the object up now; the request reports done at the end of this frame.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest(Load(path, type));
            ServicesFrame.AtEndOfFrame(request.Finish);
            return request;
        }

        /// <summary>Every live object of the type, active or not, plus the registered assets of that type.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (Object obj in Engine.FindObjects(type, true))
            {
                if (!result.Contains(obj))
                {
                    result.Add(obj);
                }
            }
            foreach (List<Object> list in s_assets.Values)
            {
                foreach (Object asset in list)
                {
                    if (asset != null && type.IsInstanceOfType(asset) && !result.Contains(asset))
                    {
                        result.Add(asset);
                    }
                }
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] all = FindObjectsOfTypeAll(typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)all[i];
            }
            return result;
        }

        private static Object Match(Object asset, Type type)
        {
            if (asset == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            // A prefab loaded as one of its components, as Unity allows: the component on its root.
            GameObject prefab = asset as GameObject;
            if (prefab != null && typeof(Component).IsAssignableFrom(type))
            {
                Component component = prefab.GetComponent(type);
                return component != null ? component : null;
            }
            return null;
        }

        private static string NormalizePath(string path)
        {
            if (path == null)
            {
                return string.Empty;
            }
            return path.Replace('\\', '/').Trim('/');
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        private readonly Object m_asset;

        internal ResourceRequest(Object asset)
        {
            m_asset = asset;
        }

        public Object asset
        {
            get { return m_asset; }
        }

        internal void Finish()
        {
            Complete();
        }
    }

    public partial class TextAsset
    {
        private readonly byte[] m_bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        /// <summary>Not Unity's: a text asset holding raw bytes, as a binary .bytes file would.</summary>
        public TextAsset(byte[] bytes)
        {
            m_bytes = bytes != null ? (byte[])bytes.Clone() : new byte[0];
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_bytes); }
        }

        public byte[] bytes
        {
            get { return (byte[])m_bytes.Clone(); }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
