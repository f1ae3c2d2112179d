// Stand-in for the Unity engine: Object.Instantiate. Clones a GameObject with its children and components,
// copying the fields Unity serializes (public and [SerializeField]; everything Odin serializes on
// Serialized* types; all state of the stand-ins' own types) and re-pointing references inside the clone
// to the copies; then Awake/OnEnable run on the active copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly s_standIns = typeof(Cloner).Assembly;

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceGo == null)
                return CloneAsset(original);

            var map = new Dictionary<object, object>(new ReferenceComparer());
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneHierarchy(sourceGo, map, pairs);
            root.name = sourceGo.name + "(Clone)";
            foreach (var p in pairs)
                CopyFields(p.Key, p.Value, map);

            var t = root.transform;
            if (parent != null)
            {
                if (position.HasValue || worldSpace)
                {
                    t.SetParent(parent, true);
                }
                else
                {
                    var lp = t.localPosition;
                    var lr = t.localRotation;
                    var ls = t.localScale;
                    t.SetParent(parent, false);
                    t.localPosition = lp;
                    t.localRotation = lr;
                    t.localScale = ls;
                }
            }
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;

            if (root.activeInHierarchy)
                Engine.PropagateActivation(root, true);
            return original is GameObject ? (Object)root : (Object)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name, source.transform.GetType(), source.activeSelf);
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, go.transform));
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                var copy = go.AddComponentSilently(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                var b = c as Behaviour;
                if (b != null)
                    ((Behaviour)copy).m_enabled = b.m_enabled;
            }
            foreach (var child in source.transform.m_children)
            {
                var childCopy = CloneHierarchy(child.m_gameObject, map, pairs);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            var map = new Dictionary<object, object>(new ReferenceComparer());
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Engine.RegisterAsset(copy);
                Engine.InvokeMessage(copy, "Awake", null);
                Engine.InvokeMessage(copy, "OnEnable", null);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            bool odin = IsOdinSerialized(source.GetType());
            for (var t = source.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
            {
                if (t == typeof(Transform) || t == typeof(MonoBehaviour))
                    break;
                bool standIn = t.Assembly == s_standIns;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !standIn)
                        continue;
                    if (!standIn && !IsSerialized(f, odin))
                        continue;
                    if (!standIn && !odin && !IsSerializableType(f.FieldType))
                        continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, standIn || odin));
                }
            }
        }

        // As the engine's serializer does for a new component or asset: fields it serializes hold an empty
        // string, array or list, or a new instance of a [Serializable] class, never null.
        public static void InitializeSerializedFields(object target, int depth = 0)
        {
            if (depth > 7)
                return;
            for (var t = target.GetType(); t != null && t != typeof(Object) && t.Assembly != s_standIns; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !IsSerialized(f, false) || !IsSerializableType(f.FieldType) || f.GetValue(target) != null)
                        continue;
                    var type = f.FieldType;
                    if (type == typeof(string))
                        f.SetValue(target, "");
                    else if (type.IsArray)
                        f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(target, Activator.CreateInstance(type));
                    else if (!type.IsValueType && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var value = Activator.CreateInstance(type);
                        f.SetValue(target, value);
                        InitializeSerializedFields(value, depth + 1);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo f, bool odin)
        {
            // Backing fields of auto-properties carry CompilerGeneratedAttribute, so they are
            // skipped here even when marked [field: SerializeField]; Unity serializes and copies
            // such fields.
            if (f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                return false;
            if (f.IsPublic)
                return true;
            foreach (var a in f.GetCustomAttributes(true))
            {
                var n = a.GetType().Name;
                if (n == "SerializeField" || n == "SerializeFieldAttribute" || n == "OdinSerializeAttribute" || n == "SerializeReference")
                    return true;
            }
            return false;
        }

        private static bool IsOdinSerialized(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.Name == "SerializedMonoBehaviour" || t.Name == "SerializedScriptableObject")
                    return true;
            }
            return false;
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
                return false;
            // Any struct passes here, and so does a Dictionary, since it is marked [Serializable].
            // Unity serializes neither a Dictionary nor a custom struct that lacks [Serializable],
            // so it would not copy them on Instantiate, while this stub does.
            return t.IsSerializable || t.IsValueType;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, bool deep)
        {
            if (value == null)
                return null;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || value is Type || value is MemberInfo)
                return value;
            object mapped;
            if (map.TryGetValue(value, out mapped))
                return mapped;
            if (value is Object)
                return value;
            // A serialized UnityEvent field gets a fresh, empty event in this stub. Unity copies
            // the event's persistent listeners into the clone.
            if (value is UnityEngine.Events.UnityEventBase)
                return Activator.CreateInstance(type, true);
            if (type.IsValueType)
            {
                if (type.Assembly == s_standIns || type.IsGenericType)
                    return value;
                var boxed = value;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(boxed, CopyValue(f.GetValue(value), map, deep));
                return boxed;
            }
            var array = value as Array;
            if (array != null)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; ++i)
                    copy.SetValue(CopyValue(array.GetValue(i), map, deep), i);
                return copy;
            }
            if (value is IList && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in (IList)value)
                    copy.Add(CopyValue(item, map, deep));
                return copy;
            }
            if (value is IDictionary && type.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in (IDictionary)value)
                    copy[CopyValue(e.Key, map, deep)] = CopyValue(e.Value, map, deep);
                return copy;
            }
            if (!deep && !type.IsSerializable)
                return value;
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
                return value;
            object result;
            try
            {
                result = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                result = RuntimeHelpers.GetUninitializedObject(type);
            }
            map[value] = result;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(result, CopyValue(f.GetValue(value), map, deep));
            }
            return result;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
