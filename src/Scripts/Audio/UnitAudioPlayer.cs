/*
 * Plays unit combat and voice sounds through the AudioPlayer base, passing each Hook as its int
 * value and exposing the enum names in matching order.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace RALRENOR.Audio {
	[CreateAssetMenu(menuName = "Audio/UnitAudioPlayer")]
	public class UnitAudioPlayer : AudioPlayer {
		/// <summary>
		/// The int value of each member is what reaches the base, so reordering members changes
		/// which sound every later member maps to.
		/// </summary>
		public enum Hook {
			MeleeAttackMetal,
			MeleeAttackFlesh,
			MeleeAttackStone,
			ArcherRelease,
			ArcherHitMetal,
			ArcherHitFlesh,
			ArcherHitStone,
			BomberExplode,
			ReceivedDamageSmall,
			ReceivedDamageLarge,
			Death,
			Spawned,
			Victory,
			Defeat,
			FlavorSpeech,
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
