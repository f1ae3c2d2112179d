/*
 * Plays narrator lines through the AudioPlayer base by casting each Hook to its int value and
 * handing it to the inherited _playEvent or _hasHook. GetHookNames returns the enum's names in
 * declaration order, so a name's position matches the int its member is cast to.
 * GetFactionChoiceHook picks the matchup commentary hook from the two players' factions.
 */
using UnityEngine;

namespace RALRENOR.Audio {
	[CreateAssetMenu(menuName = "Audio/NarratorAudioPlayer")]
	public class NarratorAudioPlayer : AudioPlayer {
		/// <summary>
		/// Members are passed by their implicit int value, so inserting or reordering one changes
		/// the int sent for every later member and shifts its name in GetHookNames.
		/// </summary>
		public enum Hook {
			PrepareForWar,
			War,
			YouWon,
			YouLost,
			Round1,
			Round2,
			Round3,
			RoundOver,
			One,
			Two,
			Three,
			Four,
			Five,
			Six,
			Seven,
			Eight,
			Nine,
			Ten,
			TowerLost,
			EnemyTowerLost,
			OneTowerLeft,
			FillrateChangeBite,
			EnemyUnitLevelUpHuman,
			EnemyUnitLevelUpUndead,
			UnitLevelUp,
			ArcherLevelUp,
			BomberLevelUpHuman,
			GiantLevelUp,
			HammerKnightLevelUp,
			KnightLevelUp,
			WizardLevelUp,
			BomberLevelUpUndead,
			FleshLobberLevelUp,
			HulkLevelUp,
			LichLevelUp,
			NecromancerLevelUp,
			SkeletonLevelUp,
			SuddenDeath,
			GameOver,
			// commenters
			HumanVsHuman,
			HumanVsUndead,
			UndeadVsHuman,
			UndeadVsUndead,
			// story
			KingHasFled,
			KingIsFound,
			FindTheKing,
			DestroyStrongholdsInOrder,
			FirstToFallLoses,
			// table
			TableSelect,
			FactionSelect,
			GodEntered,
			GodExited,
			WitchLevelUp,
			WarClericLevelUp,
			IceGolemLevelUp,
			ReaverLevelUp,
			DemonWormLevelUp,
			DemonMageLevelUp,
			DemonLordLevelUp,
			BehemothLevelUp,			
			// more commenters
			DemonVsDemon,
			DemonVsUndead,
			DemonVsHuman,
			HumanVsDemon,
			UndeadVsDemon,
			//Fleet Update
			HorrorLevelUp,
			WarBotLevelUp,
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

		/// <summary>
		/// Player one's faction selects the first half of the name. For example, Demon against
		/// Human gives DemonVsHuman.
		/// </summary>
		public static Hook GetFactionChoiceHook(Faction p1Faction, Faction p2Faction) {
			if (p1Faction == Faction.Human) {
				if (p2Faction == Faction.Human) {
					return Hook.HumanVsHuman;
				} else if (p2Faction == Faction.Undead) {
					return Hook.HumanVsUndead;
				} else if (p2Faction == Faction.Demon) {
					return Hook.HumanVsDemon;
				}
			} else if (p1Faction == Faction.Undead) {
				if (p2Faction == Faction.Human) {
					return Hook.UndeadVsHuman;
				} else if (p2Faction == Faction.Undead) {
					return Hook.UndeadVsUndead;
				} else if (p2Faction == Faction.Demon) {
					return Hook.UndeadVsDemon;
				}
			} else if (p1Faction == Faction.Demon) {
				if (p2Faction == Faction.Demon) {
					return Hook.DemonVsDemon;
				} else if (p2Faction == Faction.Human) {
					return Hook.DemonVsHuman;
				} else if (p2Faction == Faction.Undead) {
					return Hook.DemonVsUndead;
				}
			}

			// Any pair not matched above, such as a Faction value other than Human, Undead or
			// Demon, falls back to HumanVsUndead.
			return Hook.HumanVsUndead;
		}
	}
}
