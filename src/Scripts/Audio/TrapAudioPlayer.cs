/*
 * Plays trap sounds through the AudioPlayer base, passing each Hook as its int value and listing
 * the enum names in matching order.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace RALRENOR.Audio {
	[CreateAssetMenu(menuName = "Audio/TrapAudioPlayer")]
	public class TrapAudioPlayer : AudioPlayer {
		public enum Hook {
			Trigger,
			Reset,
		}

		public void Play(Hook hook, AudioSource source, GameObject go) {
			_playEvent((int)hook, source, go);
		}

		public bool HasHook(Hook hook) {
			return _hasHook((int)hook);
		}

		public override string[] GetHookNames() {
			return System.Enum.GetNames(typeof(Hook));
		}
	}
}
