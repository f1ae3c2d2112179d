// Stand-in for the Unity engine: UnityEngine.GameObject — components, hierarchy activation and lookups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        private string m_tag = "Untagged";
        private int m_layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            foreach (var t in components)
                rect |= typeof(Transform).IsAssignableFrom(t);
            m_transform = rect ? (Transform)Activator.CreateInstance(Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)), true) : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
            }
        }

        // Used by the cloner: a GameObject whose callbacks wait until the whole copy is built.
        internal GameObject(string name, Type transformType, bool activeSelf)
        {
            this.name = name;
            m_activeSelf = activeSelf;
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                    return false;
                var p = m_transform.m_parent;
                return p == null || p.m_gameObject.activeInHierarchy;
            }
        }

        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_tag; }
            // Any string is stored as the tag in this stub, whereas Unity throws when the tag is
            // not defined in the project's tag list.
            set { m_tag = value; }
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is stored in this stub, whereas Unity accepts only layers 0 to 31 and logs
            // an error for any other value.
            set { m_layer = value; }
        }

        public bool CompareTag(string tag)
        {
            // This stub only compares strings, so an undefined tag simply gives false, whereas
            // Unity reports an error for a tag that is not defined.
            return m_tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
                Engine.PropagateActivation(this, now);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return ReplaceTransform(componentType);
            AddRequiredComponents(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.InitializeSerializedFields(c);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.RegisterComponent(c);
            if (activeInHierarchy)
                Engine.ActivateComponent(c);
            return c;
        }

        // [RequireComponent]: the components a type needs are added with it.
        private void AddRequiredComponents(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                        AddComponent(t);
                }
            }
        }

        internal Component AddComponentSilently(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.RegisterComponent(c);
            return c;
        }

        private Transform ReplaceTransform(Type transformType)
        {
            if (m_transform.GetType() == transformType)
                return m_transform;
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.m_gameObject = this;
            t.CopyFrom(old);
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            old.m_destroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
            {
                if (c is T)
                    return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_components)
            {
                if (c.GetType().Name == type || c.GetType().FullName == type)
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components)
            {
                if (c is T)
                    results.Add((T)(object)c);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var c = FindInChildren(this, typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        // The object itself is searched whatever its state, as the engine does; its children only while active.
        private static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            var own = go.GetComponent(type);
            if (own != null)
                return own;
            foreach (var child in go.m_transform.m_children)
            {
                if (includeInactive || child.m_gameObject.m_activeSelf)
                {
                    var c = FindInChildren(child.m_gameObject, type, includeInactive);
                    if (c != null)
                        return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, results);
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (var c in go.m_components)
            {
                if (c is T)
                    results.Add((T)(object)c);
            }
            foreach (var child in go.m_transform.m_children)
                CollectInChildren(child.m_gameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            var c = GetComponentInParent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy)
                    continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_components.ToArray())
            {
                if (c is Behaviour && !((Behaviour)c).enabled)
                    continue;
                received |= Engine.InvokeMessage(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.LiveGameObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    var first = path.Split('/')[0];
                    if (go.transform.m_parent == null && go.name == first)
                    {
                        var t = path == first ? go.transform : go.transform.Find(path.Substring(first.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
