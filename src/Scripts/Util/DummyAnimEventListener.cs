using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// This component listens for an animation event.  It is intended to prevent unity animation warnings.
    /// </summary>
    internal class DummyAnimEventListener : MonoBehaviour
    {                                                      
        /// <summary>
        /// Receives animation events that call this method name, so they find a handler. The event
        /// name is ignored.
        /// </summary>
        private void _onAnimEventTriggered(string eventName)
        {
        }

    }
}
