/*
 * Exposes the base hook lookup through a Press/Unpress enum whose values 0 and 1 are the ints
 * stored in m_hooks.
 */
using System;
using UnityEngine;

namespace RALRENOR.Audio
{
    [CreateAssetMenu(menuName = "Audio/ButtonAudioPlayer")]
    public class ButtonAudioPlayer : AudioPlayer
    {
        public enum Hook { Press, Unpress }

        public void Play(Hook hook, AudioSource source, GameObject go)
        {
            _playEvent((int)hook, source, go);
        }

        public bool HasHook(Hook hook)
        {
            return _hasHook((int) hook);
        }

        public override string[] GetHookNames()
        {
            // The names come back in declaration order, matching the enum values.
            return Enum.GetNames(typeof (Hook));
        }
    }
}
