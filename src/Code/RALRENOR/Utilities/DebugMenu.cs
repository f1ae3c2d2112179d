/*
 * Debug menu data: a registry singleton that keeps at most one object per exact runtime type, plus
 * a menu component that points to an asset listing types and objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Sirenix.OdinInspector;

using Object = UnityEngine.Object;
using RALRENOR.Units;

namespace RALRENOR.Util
{
#region DEBUG_OBJECTS
    /// <summary>
    /// Object registry for storing objects to combine into debug menu
    /// </summary>
    public class DebugObjectRegistry : SingletonBehaviour<DebugObjectRegistry>
    {
        public HashSet<object> Objects = new HashSet<object>();

        /// <summary>
        /// Conditional("UNITY_EDITOR"), so calls disappear in player builds.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void AddUnique(object obj)
        {
            // Matches exact types only, so an instance of a derived type does not replace one of
            // its base type.
            Objects.RemoveWhere(o => o.GetType() == obj.GetType());
            Objects.Add(obj);
        }
    }

    public class DebugMenu : SerializedMonoBehaviour
    {
        public DebugMenuObjects DebugObjects;
    }

    public class DebugMenuObjects : SerializedScriptableObject
    {
        public List<System.Type> Types = new List<System.Type>();

        public List<Object> Objects;
    }
    #endregion
}
