/*
 * Maps integer hooks to AudioEvents through two parallel arrays, where m_hooks[i] is played with
 * m_events[i]; subclasses turn their own enum values into these ints.
 */
using UnityEngine;

namespace RALRENOR.Audio
{
    public abstract class AudioPlayer : ScriptableObject
    {
        [SerializeField]
        private int[] m_hooks;
        [SerializeField]
        private AudioEvent[] m_events;

        public abstract string[] GetHookNames();

        protected void _playEvent(int hook, AudioSource source, GameObject go)
        {
            // The first matching hook wins; an unmatched hook plays nothing and logs nothing.
            for (int i = 0; i < m_hooks.Length; ++i)
            {
                if (m_hooks[i] == hook)
                {
                    // m_events needs an entry at every index where a hook matches.
                    if (m_events[i] == null)
                    {
                        Debug.Log("#AUDIO#" + __FUNCTION_._ + " audio event not found for hook: " + hook);
                        return;
                    }
                    m_events[i].Play(source, go);
                    return;
                }
            }
        }

        protected bool _hasHook(int hook)
        {
            for (int i = 0; i < m_hooks.Length; ++i)
            {
                if (m_hooks[i] == hook)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
