/*
 * A support unit that heals allies of its OwnerGod with a periodic expanding pulse. While not
 * pulsing and alive, Update counts down m_currentPulseTime. At zero it heals itself, starts the
 * PulseVisual pulse and empties m_entitiesToHeal. While PulseVisual reports pulsing, Update scans
 * every 0.1s for injured same-god units inside the pulse's current radius, and heals each one at
 * most once per pulse. The animation-change handler and the "pulseFinished" event switch between
 * walk, walk-heal and idle around each pulse.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units
{
	public class WarCleric : Unit, IAnimEventListener
	{
		[Title("WarCleric")]
		public GameObject WarClericHeal;
		public PulseVisual PulseVisual;
		public AnimationCurve FadeOutCurve;
		public AnimationCurve SpeedSlowCurve;

		/// <summary>
		/// Hashes passed to Renderer.SetAnim and compared against in the animation-change handler.
		/// </summary>
		private static int s_walkHash = 765711723;
		private static int s_idleAnim = 2081823275;
		private static int s_walkHealHash = 1080829965;

		/// <summary>
		/// Last animation the renderer switched to, other than walk-heal, so a pulse can tell
		/// whether the unit was walking.
		/// </summary>
		private int m_lastAnimHash;

		/// <summary>
		/// Time since the last range scan during a pulse, reset by each scan and by _pulse.
		/// </summary>
		private float m_currHealTimeCheck;
		private const float HEAL_INTERVAL_CHECK = 0.1f;

		/// <summary>
		/// Units already healed in the current pulse, so repeated scans of a growing radius skip
		/// them.
		/// </summary>
		private HashSet<Entity> m_entitiesToHeal;
		private float m_currentPulseTime;

		/// <summary>
		/// Remembers that a pulse was running, so the first frame after it ends reloads the timer
		/// exactly once.
		/// </summary>
		private bool m_pulsing;

		public override void Awake()
		{
			base.Awake();
			_setType(EntityType.WarCleric);

			m_goalSelector = new GoalSelector();
			m_goalSelector.AddGoal(new DieGoal(this));
			m_goalSelector.AddGoal(new RestGoal(this));
			m_goalSelector.AddGoal(new HeadToFriendlyTowerGoal(this, EntityType.FlagTower));
			m_goalSelector.AddGoal(new IdleByTowerGoal(this, EntityType.FlagTower));
			m_goalSelector.AddGoal(new WarClericIdleByUnitGoal(this));
			m_goalSelector.AddGoal(new WarClericFollowUnitGoal(this));
			m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
			m_goalSelector.AddGoal(new HandleDefeatGoal(this));
			m_goalSelector.AddGoal(new SpawnGoal(this));

			m_entitiesToHeal = new HashSet<Entity>();
		}

		public override void Start()
		{
			base.Start();
			// The first pulse waits the first-attack delay rather than the normal interval.
			m_currentPulseTime = GetTimeToFirstAttack();

			PulseVisual.Setup(CurrentBattleStats.UnitAttackMaxRange);
			((UnitRenderer)(object)Renderer).RegisterForAnimationChange(_animChangeHandler);

			Renderer.AddAnimEventListener("pulseFinished", this);
		}

		public override void Update()
		{
			base.Update();
			PulseVisual.Update();

			float deltaTime = Time.deltaTime;
			if(PulseVisual.Pulsing)
			{
				m_pulsing = true;
				m_currHealTimeCheck += deltaTime;

				// Strict comparison: at 0.016s per frame the scan fires on the seventh frame, at
				// 0.112s.
				if(m_currHealTimeCheck > HEAL_INTERVAL_CHECK)
				{
					m_currHealTimeCheck = 0f;

					List<Entity> entitiesInRange = EntityManager.Instance.GetEntitiesOfGodWithinRange(OwnerGod, GetPos(), PulseVisual.CurrentRadius,
						EntityType.Unit, filter: _normalUnitIsInjured);

					for(int i = 0; i < entitiesInRange.Count; i++)
					{
						Entity entity = entitiesInRange[i];
						if(!m_entitiesToHeal.Contains(entitiesInRange[i]))
						{
							m_entitiesToHeal.Add(entity);

							entity.Heal(OwnerGod, CurrentBattleStats.UnitAttackStrengthRandom, GetEntityType());
							Instantiate(WarClericHeal, entity.transform, false);
						}
					}
				}
			}
			else if(!IsDead())
			{
				// Dead clerics stop counting down; after a pulse the wait restarts from the full
				// attack interval.
				if(m_pulsing)
				{
					m_currentPulseTime = GetTimeBetweenAttacks();
					m_pulsing = false;
				}

				m_currentPulseTime -= deltaTime;
				if(m_currentPulseTime <= 0f)
				{
					// The cleric heals itself on each pulse, but shows the heal effect only if
					// still injured after healing.
					Heal(OwnerGod, CurrentBattleStats.UnitAttackStrengthRandom, GetEntityType());
					if(Health < CurrentBattleStats.MaxHealth)
					{
						Instantiate(WarClericHeal, transform, false);
					}

					_pulse();
					// Emptying the set lets every unit be healed again by the new pulse.
					m_entitiesToHeal.Clear();

					//if we're walking heal, actually set the anim because the OnFinished events from the listener will now go off.
					if(m_lastAnimHash == s_walkHash)
					{
						Renderer.SetAnim(s_walkHealHash);
					}
				}
			}
		}

		private void _pulse()
		{
			PulseVisual.Pulse();
			m_currHealTimeCheck = 0f;
		}
		/// <summary>
		/// Keeps other units below max health that are not untargetable.
		/// </summary>
		private bool _normalUnitIsInjured(Entity entity)
		{
			Unit unit = entity as Unit;
			return entity != this && unit.Health < unit.CurrentBattleStats.MaxHealth && !unit.CurrentKeywordStats.Untargetable;
		}

		private void _animChangeHandler(int newAnim, int oldAnim)
		{
			// Walk-heal is ignored, so walk then walk-heal leaves m_lastAnimHash on walk.
			if(newAnim != s_walkHealHash)
			{
				m_lastAnimHash = newAnim;
			}
		}

		/// <summary>
		/// Runs on "pulseFinished": idle if the pathfinder is stopped, otherwise walk.
		/// </summary>
		public void EventTriggered(string eventName)
		{
			if(Pathfinder.IsStopped())
			{
				Renderer.SetAnim(s_idleAnim);
			}
			else
			{
				Renderer.SetAnim(s_walkHash);
			}
		}
	}
}
