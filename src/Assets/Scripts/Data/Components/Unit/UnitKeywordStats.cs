/*
 * Asset of a unit's keyword flags plus some tuning amounts, created from the editor's asset menu.
 * It has no logic of its own, and each flag is read by other code.
 */
using UnityEngine;

namespace RALRENOR.Units.Data
{
	[CreateAssetMenu( menuName = "RALRENOR/Units/Keyword Stats" )]
	public class UnitKeywordStats : ScriptableObject
	{
		public bool Sentry = false;
		public bool Menace = false;
		public bool Stealth = false;
		public bool Champion = false;
		public bool Charger = false;
		public bool Knockback = false;
		public float KnockbackDistance = 1f;
		public bool Regeneration = false;
		public float RegenerationAmount = 5;
		public bool Pacifist = false;
		public bool Flying = false;
		public float FlyHeight = 1.0f;
		public bool Heavy = false;
		public bool AttackIgnoresHeavy = false;
		/// <summary>
		/// The witch attack goal reads this flag: units with it take no projectile damage from
		/// either hit path.
		/// </summary>
		public bool IgnoreProjectiles = false;
		public bool IgnoreAllEffectsAndSpells = false;
		public bool UntargetableByProjectiles = false;
		public bool UnableToAttackWithProjectiles = false;
		public bool Untargetable;
		public bool NoPathfinder;
		public bool LocksToTarget;
		public float DamageReduction = 0f;
		public float AnimationSpeedBaseline;

		/// <summary>
		/// Hidden from the inspector but still serialized. The witch attack goal checks its
		/// AttackModifier.Single through the unit.
		/// </summary>
		[HideInInspector]
		public AttackModifier AttackModifier;

		public UnitLevelUpStats LevelUpStats;
		public float LifestealAmount = 3f;
		public float ConeDegrees = 40f;
		public bool MeleeTargetLock = false;
		public bool LimitVictims = false;

		/// <summary>
		/// Returns a constant label, not the asset's name.
		/// </summary>
		public override string ToString()
		{
			return "[UnitKeywordStats]";
		}
	}
}
