/*
 * Plays tower sounds through the AudioPlayer base, casting each Hook to its int value;
 * GetHookNames returns the enum names in that same order.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace RALRENOR.Audio {
	[CreateAssetMenu(menuName = "Audio/TowerAudioPlayer")]
	public class TowerAudioPlayer : AudioPlayer {
		/// <summary>
		/// Appending keeps existing int values unchanged, while inserting shifts later ones.
		/// </summary>
		public enum Hook {
			ElectricZap,
			Shoot,
			SpawnSlam,
			StartActiveLoop,
			StopActiveLoop,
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
