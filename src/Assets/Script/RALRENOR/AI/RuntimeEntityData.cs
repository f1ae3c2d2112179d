/*
 * Holds a serializable snapshot of an entity's combat state for the AI: position, health, attack
 * and spawn timers, animation offsets and status effects. Reset fills it from a live entity or
 * from card stats, and Clone copies it into another instance; both start by clearing the instance
 * that receives the data. Status effect records, and the modifier records inside them, mostly come
 * from per-instance StaticPools that _clear rewinds, so old objects are reused rather than new
 * ones allocated.
 */
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.AI
{
	[Serializable]
	public class RuntimeEntityData
	{
		private const int MAX_STATUS_EFFECT = 10;
		public Vector3 Position;
		public float Health;
		[NonSerialized] public TestEntity Target;
		public int TargetIdx = -1;

		/// <summary>
		/// Wraps the TimeTillAttack field; every write to that field in this class goes through
		/// this property.
		/// </summary>
		public float TimeTillAttackChecked
		{
			get { return TimeTillAttack; }
			set { TimeTillAttack = value; }
		}

		public float TimeTillAttack;
		public float FiringTime;
		public float SpawnTime;
		public bool Attacking;
		public bool Cocooned;
		public bool IsDebug;
		public float VerticalOffset;
		public float PrimaryAttackAnimationOffset;
		public float SecondaryAttackAnimationOffset;

		public List<StatusEffectInfo> StatusEffects = new List<StatusEffectInfo>();
		/// <summary>
		/// Preallocates ten status effect records. The pool grows past that when needed, and _clear
		/// rewinds it, so records handed out before a clear are reused.
		/// </summary>
		private StaticPool<StatusEffectInfo> m_statusEffectPool =
			new StaticPool<StatusEffectInfo>(() => new StatusEffectInfo(), MAX_STATUS_EFFECT);

		public void CloneInto(RuntimeEntityData clone)
		{
			Clone(clone);
		}

		public void Clone(RuntimeEntityData clone)
		{
			// Clearing first rewinds the receiving instance's pool and empties its effects, so the
			// copied effects are rebuilt from its own pool and not shared with this instance. The
			// non-serialized Target is not copied; only TargetIdx is.
			clone._clear();
			clone.Position = Position;
			clone.Health = Health;
			clone.TargetIdx = TargetIdx;
			clone.TimeTillAttackChecked = TimeTillAttack;
			clone.FiringTime = FiringTime;
			clone.SpawnTime = SpawnTime;
			clone.VerticalOffset = VerticalOffset;
			clone.PrimaryAttackAnimationOffset = PrimaryAttackAnimationOffset;
			clone.SecondaryAttackAnimationOffset = SecondaryAttackAnimationOffset;
			clone.Attacking = Attacking;
			clone.Cocooned = Cocooned;
			clone.IsDebug = IsDebug;
			if (StatusEffects.Count > 0)
			{
				foreach (var statusEffectInfo in StatusEffects)
				{
					var cloneStatus = clone.m_statusEffectPool.GetObject();
					cloneStatus.Reset(statusEffectInfo);
					clone.StatusEffects.Add(cloneStatus);
				}
			}
		}

		public void Reset(Entity e)
		{
			// Runs the card-stats Reset first. It clears state and sets defaults, such as a
			// SpawnTime of -10, which the unit goal checks below may overwrite.
			Reset(e.CardName, e.CurrentBattleStats, e.Position);
			var eHealth = e as IEntityHealth;
			// An entity without IEntityHealth must be a Trap, or the cast throws; a Trap's
			// remaining uses stand in for its health.
			if (eHealth != null)
				Health = eHealth.AttackHealth;
			else
				Health = ((Trap)e).NumUsesLeft;

			var unit = e as Unit;
			if (unit != null)
			{
				var goal = unit.GetGoalSelector().CurrentGoal;
				var attackGoal = goal as AttackEntityGoal;
				if (attackGoal != null)
				{
					// Applies only while the current goal is an attack. The value is the time
					// until the next attack plus the animation delay before damage lands, and it
					// replaces the default taken from the stats.
					TimeTillAttackChecked = attackGoal.TimeUntilNextAttack + AITactics.AnimTimeTillDamage(e.CardName);
					FiringTime = attackGoal.FiringTimeForAI;
				}
				var spawnGoal = goal as SpawnGoal;
				if (spawnGoal != null)
				{
					// Negative of the time already spent spawning, so 1.5 seconds into the spawn
					// gives -1.5.
					SpawnTime = -spawnGoal.TimeInGoal;
				}
				Cocooned = goal is UndyingCocoonGoal;
			}

			VerticalOffset = e.GetVerticalFiringOffset();
			PrimaryAttackAnimationOffset = e.PrimaryAttackAnimationOffset;
			SecondaryAttackAnimationOffset = e.SecondaryAttackAnimationOffset;

			var statusEffects = e.ActiveStatusEffects;
			if (statusEffects != null)
			{
				for (int i = 0; i < statusEffects.Count; i++)
				{
					var statusEffect = statusEffects[i];
					var infoEffect = m_statusEffectPool.GetObject();
					// Passing fresh as false copies the effect's remaining time rather than its
					// full duration.
					infoEffect.Reset(statusEffect, fresh:false);
					StatusEffects.Add(infoEffect);
				}
			}
		}

		public void Reset(CardName cardName, UnitBattleStats unitBattleStats, Vector3 position)
		{
			_clear();
			Position = position;
			SetIntialHealth(unitBattleStats);
			TimeTillAttackChecked = unitBattleStats.TimeToFirstAttacksAvg + AITactics.AnimTimeTillDamage(cardName);
			SpawnTime = -10;
		}

		private void _clear()
		{
			m_statusEffectPool.Reset();
			Target = null;
			TargetIdx = -1;
			VerticalOffset = 0;
			PrimaryAttackAnimationOffset = 0;
			SecondaryAttackAnimationOffset = 0;
			if (StatusEffects != null)
				StatusEffects.Clear();
			Attacking = Cocooned = false;
		}

		public void AddStatusEffect(StatusEffectInfo sei)
		{
			// Indefinite effects are stored by reference, shared with the caller. Timed effects
			// are copied into a pooled record.
			if (sei.Indefinite)
			{
				StatusEffects.Add(sei);
			}
			else
			{
				var clonedEffect = m_statusEffectPool.GetObject();
				sei.CloneInto(clonedEffect);
				StatusEffects.Add(clonedEffect);
			}
		}

		public void SetIntialHealth(UnitBattleStats unitBattleStats)
		{
			Health = unitBattleStats.InitialHealth();
			// Falls back to the use count when the stats give no health, so 0 health with 3 uses
			// yields 3.
			if (Health == 0 && unitBattleStats.NumUses > 0)
				Health = unitBattleStats.NumUses;
		}

		public void AddStatusEffect(StatusEffect statusEffect)
		{
			var effect = m_statusEffectPool.GetObject();
			// Passing fresh as true starts the record at the effect's full Time.
			effect.Reset(statusEffect, true);
			StatusEffects.Add(effect);
		}

		public bool HasStatusEffect(StatusEffect statusEffect)
		{
			foreach (var seInfo in StatusEffects)
			{
				// Matches on the effect name only.
				if (seInfo.Name == statusEffect.EffectName)
					return true;
			}
			return false;
		}

		public override string ToString()
		{
			return this.MembersString();
		}
	}

	/// <summary>
	/// Pooled copy of a status effect: its name, indefinite flag, remaining time, and unit and
	/// tower modifier lists.
	/// </summary>
	[Serializable]
	public class StatusEffectInfo
	{
		public List<AttributeModifierInfo> UnitAttributeModifiers = new List<AttributeModifierInfo>(5);
		public List<AttributeModifierInfo> TowerAttributeModifiers = new List<AttributeModifierInfo>(5);

		public string Name;
		public bool Indefinite;
		public float RemainingTime;

		/// <summary>
		/// Each info owns ten preallocated modifier records, which _clear rewinds before the lists
		/// are refilled.
		/// </summary>
		private StaticPool<AttributeModifierInfo> m_unusedModifierInfos =
			new StaticPool<AttributeModifierInfo>(() => new AttributeModifierInfo(), 10);

		public void Reset(StatusEffect statusEffect, bool fresh)
		{
			Name = statusEffect.EffectName;
			Indefinite = statusEffect.Indefinite;
			RemainingTime = fresh ? statusEffect.Time : statusEffect.GetRemainingTime();
			_clear();
			_cloneList(statusEffect.AttributeModifiers, UnitAttributeModifiers);
			_cloneList(statusEffect.TowerAttributeModifiers, TowerAttributeModifiers);
		}

		public void Reset(StatusEffectInfo statusEffect)
		{
			Name = statusEffect.Name;
			Indefinite = statusEffect.Indefinite;
			RemainingTime = statusEffect.RemainingTime;
			_clear();
			_cloneList(statusEffect.UnitAttributeModifiers, UnitAttributeModifiers);
			_cloneList(statusEffect.TowerAttributeModifiers, TowerAttributeModifiers);
		}

		public void Reset(string name, bool indefinite, float remainingTime, List<AttributeModifierInfo> unitAttributeModifiers, List<AttributeModifierInfo> towerAttributeModifiers)
		{
			Name = name;
			Indefinite = indefinite;
			RemainingTime = remainingTime;
			// Takes the given lists by reference, so a later Reset on this info clears those same
			// lists in place.
			UnitAttributeModifiers = unitAttributeModifiers;
			TowerAttributeModifiers = towerAttributeModifiers;
		}

		public void CloneInto(StatusEffectInfo statusEffectInfo)
		{
			statusEffectInfo.Reset(this);
		}

		public override string ToString()
		{
			// Lists only the unit modifiers; tower modifiers are left out.
			return Name + ":" + StringUtil.ToCSV(UnitAttributeModifiers);
		}

		private void _clear()
		{
			m_unusedModifierInfos.Reset();
			UnitAttributeModifiers.Clear();
			TowerAttributeModifiers.Clear();
		}

		private void _cloneList(List<AttributeModifier> statusEffectAttributeModifiers,
			List<AttributeModifierInfo> unitAttributeModifiers)
		{
			foreach (var usedModifier in statusEffectAttributeModifiers)
			{
				var clonedModifer = m_unusedModifierInfos.GetObject();
				clonedModifer.Reset(usedModifier);
				unitAttributeModifiers.Add(clonedModifer);
			}
		}

		private void _cloneList(List<AttributeModifierInfo> from, List<AttributeModifierInfo> to)
		{
			foreach (var usedModifier in from)
			{
				var clonedModifer = m_unusedModifierInfos.GetObject();
				clonedModifer.Reset(usedModifier);
				to.Add(clonedModifer);
			}
		}
	}
}
