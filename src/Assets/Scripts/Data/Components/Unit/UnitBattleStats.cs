/*
 * Asset holding a unit's combat tuning, created from the editor's asset menu. Many values come as
 * min/max pairs. The helper members turn a pair into a random roll, an average, or the value that
 * matches a unit or tower target, with zero for other types. InitialHealth uses StartHealth unless
 * it is zero.
 */
using UnityEngine;
using RALRENOR.Entities;

namespace RALRENOR.Units.Data
{
	[CreateAssetMenu( menuName = "RALRENOR/Units/Battle Stats" )]
	public sealed class UnitBattleStats : ScriptableObject
	{
		public string GoogleSheetUnitName;
		/// <summary>
		/// These min/max pairs feed UnityEngine.Random.Range in the random properties below.
		/// </summary>
		public float UnitAttackStrengthMin = 1;
		public float UnitAttackStrengthMax = 2;

		public float TowerAttackStrengthMin = 0.1f;
		public float TowerAttackStrengthMax = 0.2f;

		public float TimeBetweenAttacksMin = 0.25f;
		public float TimeBetweenAttacksMax = 0.6f;

		public float TimeToFirstAttacksMin = 0.25f;
		public float TimeToFirstAttacksMax = 0.6f;

		public float UnitAttackMinRange = 0.0f;
		public float UnitAttackMaxRange = 0.3f;

		public float TowerAttackMinRange = 0.3f;
		public float TowerAttackMaxRange = 0.3f;

		public float UnitChargeRangeMin = 0f;
		public float UnitEngagementRange = 1.0f;
		public float UnitChargeRange = 1.0f;
		public float UnitChargeCooldown = 1.5f;

		public float MinSpeed = 0.65f;
		public float MaxSpeed = 0.9f;
		public float MaxHealth = 10;
		/// <summary>
		/// Zero means the unit starts at MaxHealth.
		/// </summary>
		public float StartHealth;
		public float TurnSpeed = 10;
		public float FlightTurnSpeed = 5;
		public float DeathExplosionDamage = 0;
		public float DeathExplosionRange = 0;
		public float ExplosiveForce;
		public float DamageRadius = 0.4f;
		public float FootprintRange = 0.0f;
		public int MinionSpawnCap = 0;
		public float MinionSpawnTime;
		public float ChargeModifier = 1.0f;
		public float ExpKillModifier = 1.0f;
		public float ExpDamageModifier = 1.0f;
		public float SecondaryAttackTime = 3.0f;
		
		public float SecondaryAttackStartup = 3.0f;
		public float SecondaryAttackStrength = 8.0f;
		public float SecondaryAttackRange = 1.0f;
		public float SecondaryAttackRadius = 1.0f;
		public float ChannelingOffset = 0.0f;
		public int NumUses;
		public float ResetTime;
		public bool Permanent = false;
		[HideInInspector]
		public string LevelUpFunction;
		public float HealthDrainMax = 0f;
		public float EnragePercentTaken = 0f;
		public float EnrageDamageIncrease = 0f;
		public float EnrageMovement = 0f;
		public float EnrageAttackSpeed = 0f;
		public float HealthDrainTime = 45f;
		public float ManaPerUnit;
		public float RadiusIncreaseMin = 1f;
		public float RadiusIncreaseMax = 1f;
		public float RadiusIncreaseTime = 45f;
		public float StatusEffectDuration;
		/// <summary>
		/// int.MaxValue leaves the target count effectively uncapped.
		/// </summary>
		public int MaxTargets = int.MaxValue;
		public float CocoonHealth;
		public float RespawnTime;
		public float FiringTimer;

		/// <summary>
		/// Rolls anew on every read, so two reads can differ.
		/// </summary>
		public float UnitAttackStrengthRandom
		{
			get
			{
				return UnityEngine.Random.Range( UnitAttackStrengthMin, UnitAttackStrengthMax);
			}
		}

		public float TowerAttackStrengthRandom
		{
			get
			{
				return UnityEngine.Random.Range( TowerAttackStrengthMin, TowerAttackStrengthMax);
			}
		}

		/// <summary>
		/// Unit is tested before Tower, so a type matching both gets unit damage. Any other type
		/// gets 0.
		/// </summary>
		public float GetAttackDamageAgainst( EntityType entityType )
		{
			if ( Entity.IsA( entityType, EntityType.Unit ) )
				return UnitAttackStrengthRandom;
			if ( Entity.IsA( entityType, EntityType.Tower ) )
				return TowerAttackStrengthRandom;
			return 0;
		}

		/// <summary>
		/// Same branch order, but returns the upper bound with no roll.
		/// </summary>
		public float GetMaxAttackDamageAgainst( EntityType entityType )
		{
			if ( Entity.IsA( entityType, EntityType.Unit ) )
				return UnitAttackStrengthMax;
			if ( Entity.IsA( entityType, EntityType.Tower ) )
				return TowerAttackStrengthMax;
			return 0;
		}

		/// <summary>
		/// Only the max ranges are read here. The min ranges are not used by this class.
		/// </summary>
		public float GetMaxRangeAgainst( EntityType entityType )
		{
			if ( Entity.IsA( entityType, EntityType.Unit ) )
				return UnitAttackMaxRange;
			if ( Entity.IsA( entityType, EntityType.Tower ) )
				return TowerAttackMaxRange;
			return 0;
		}

		public float TimeBetweenAttacksAvg
		{
			get
			{
				// Example: the defaults 0.25 and 0.6 average to 0.425 seconds.
				return ( TimeBetweenAttacksMin + TimeBetweenAttacksMax ) * 0.5f;
			}
		}

		public float TimeBetweenAttacksRandom
		{
			get
			{
				return UnityEngine.Random.Range( TimeBetweenAttacksMin, TimeBetweenAttacksMax);
			}
		}

		public float TimeToFirstAttacksAvg
		{
			get
			{
				return ( TimeToFirstAttacksMin + TimeToFirstAttacksMax ) * 0.5f;
			}
		}

		public float TimeToFirstAttacksRandom
		{
			get
			{
				return UnityEngine.Random.Range( TimeToFirstAttacksMin, TimeToFirstAttacksMax );
			}
		}

		/// <summary>
		/// Example: StartHealth 0 and MaxHealth 10 give 10, while StartHealth 4 gives 4.
		/// </summary>
		public float InitialHealth()
		{
			if ( StartHealth != 0f )
				return StartHealth;
			return MaxHealth;
		}

		public override string ToString()
		{
			// Returns the unit name field, so logs and the inspector show which asset this is.
			return GoogleSheetUnitName;
		}
	}
}
