/*
 * Lazily found or created singleton that draws scene-view gizmos for whatever IDebugInfo is
 * assigned to it.
 */
using static RALRENOR.AI.AITactics;
using UnityEngine;
using Sirenix.OdinInspector;

namespace RALRENOR.Util
{
    public class DebugInfoDrawer : MonoBehaviour
    {
        private static DebugInfoDrawer _instance;
        public static DebugInfoDrawer Instance
        {
            get
            {
                if(_instance == null)
                {
                    // Looks for an existing instance in the scene first; only when none exists
                    // does it create a new GameObject, named "(singleton)
                    // RALRENOR.Util.DebugInfoDrawer".
                    _instance = GameObject.FindObjectOfType<DebugInfoDrawer>();

                    if(_instance == null)
                    {
                        GameObject go = new GameObject();
                        _instance = go.AddComponent<DebugInfoDrawer>();
                        go.name = "(singleton) "+typeof(DebugInfoDrawer);
                    }
                }

                return _instance;
            }
        }

        public IDebugInfo DebugInfo;

        /// <summary>
        /// Called by the editor; nothing is drawn while DebugInfo is null.
        /// </summary>
        void OnDrawGizmos()
        {
            if(DebugInfo!=null)
                DebugInfo.DrawGizmos();
        }
    }
}
