/*
 * A projectile unit with its own death effect, rising spawn and cackle timing, all passed to its
 * goals from inspector values. Engagement skips targets that already carry this witch's attack
 * status effect.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.Units
{
	public class Witch : ProjectileUnit
	{
		public GameObject WitchSpawnEffect;
		public GameObject WitchDeath;
		public float RisingSpawnSpeed = 1f;
		public float RisingDeceleration = 0.5f;

		public float CackleMinTime = 0.5f;
		public float CackleMaxTime = 1f;

		public override void Awake()
		{
			base.Awake();
			_setType(EntityType.Witch);

			m_goalSelector = new GoalSelector();
			// Death uses the WitchDeath effect rather than the default goal's.
			m_goalSelector.AddGoal(new DieGoal(this, WitchDeath, 0f));
			m_goalSelector.AddGoal(new RestGoal(this));
			m_goalSelector.AddGoal(new WitchHeadToFriendlyTowerGoal(this, EntityType.FlagTower, CackleMinTime, CackleMaxTime));
			m_goalSelector.AddGoal(new WitchEngageGoal(this, CackleMinTime, CackleMaxTime, filterToUse: DoesNotHaveStatusEffect));
			m_goalSelector.AddGoal(new WitchAttackEntityGoal(this, EntityType.Unit));
			m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
			m_goalSelector.AddGoal(new HandleDefeatGoal(this));
			// The spawn rise starts at RisingSpawnSpeed and slows by RisingDeceleration.
			m_goalSelector.AddGoal(new WitchSpawnGoal(this, RisingSpawnSpeed, RisingDeceleration, WitchSpawnEffect));

			m_forceTrackTarget = true;
		}

		/// <summary>
		/// Used as the engage filter, so an already-affected target is passed over for a fresh one.
		/// </summary>
		public bool DoesNotHaveStatusEffect(Entity entity)
		{
			return !entity.HasStatusEffect(AttackStatusEffect);
		}
	}
}
