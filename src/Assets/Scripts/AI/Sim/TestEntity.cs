/*
 * A simulation-side entity for the AI. Mutable per-entity values such as health, position and
 * status effects live in a RuntimeEntityData, while static attack and targeting traits are read
 * from an entity info looked up by card name in CommonData.BattleSimInfo. Instances come from
 * object pools. The static Create overloads gather battle and keyword stats, either by card name
 * or from a live Entity, and all of them funnel into the full overload that fills a pooled object.
 * Clone and CloneInto copy an entity into another pooled object. The attribute modifier list is a
 * cache: it is rebuilt on demand from the current status effects and dropped whenever an effect is
 * added.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RALRENOR.AI
{
	[Serializable]
	public class TestEntity : IPositionable
	{
		#region valuetype data
		// -------------------
		// -------------------
		// complex serailize part
		public Sim.ISpecialBehaviour SpecialBehaviour;
        // -------------------
        public string Pool;
		// -------------------


		// pure valuetype data, simple serailize
		public RuntimeEntityData RuntimeData;

		#endregion

		#region custom fields
		/// <summary>
		/// Null means stale. The AttributeModifiers getter rebuilds it, and every AddStatusEffect
		/// overload resets it to null.
		/// </summary>
		private List<AttributeModifierInfo> m_attributeModifiers;
        private EntityType m_entityType;
        #endregion

        #region add monobehaviour entitytype

        public EntityType EntityType { get => m_entityType;
            set { m_entityType = value; }
        }

        public static CommonData CommonData { get { return AIUtil.CommonData; } }

        /// <summary>
        /// These forwarding properties, and Radius below, read m_entityInfo, which is assigned only
        /// by Create and CloneInto.
        /// </summary>
        public bool IsProjectileAttack { get { return m_entityInfo.IsProjectileAttack; } }
		public bool UsePathForEngage { get { return m_entityInfo.UsePathForEngage; } }
		public bool TargetsUnits { get { return m_entityInfo.TargetsUnits; } }
		public bool TargetsTowers { get { return m_entityInfo.TargetsTowers; } }
		public bool LocksToTowers { get { return m_entityInfo.LocksToTowers; } }
		public bool HeadToFriendlyTowers { get { return m_entityInfo.HeadToFriendlyTowers; } }
		public bool EngageFriendlyUnits { get { return m_entityInfo.EngageFriendlyUnits; } }
		public bool EngageAlongGround { get { return m_entityInfo.EngageAlongGround; } }
		public bool AttackIsHeal { get { return m_entityInfo.AttackIsHeal; } }
		public bool NoTargetAttacks { get { return m_entityInfo.NoTargetAttacks; } }
		public bool IsAoe { get { return m_entityInfo.IsAoe; } }
		public bool IsLaser { get { return m_entityInfo.IsLaser; } }
		public float TriggerRadius { get { return m_entityInfo.TriggerRadius; } }
		public float DamageRadius { get { return m_entityInfo.DamageRadius; } }
		public StatusEffect AttackStatusEffect { get { return m_entityInfo.AttackStatusEffect; } }
		public StatusEffectArea AttackEffectArea { get { return m_entityInfo.AttackEffectArea; } }
		public StatusEffect SpawnStatusEffect { get { return m_entityInfo.SpawnStatusEffect; } }
        /// <summary>
        /// Assigned by Create and copied by CloneInto; DamageAgainst and MaxRangeAgainst read from
        /// these stats.
        /// </summary>
        public RALRENOR.Units.Data.UnitBattleStats AttackBattleStats { get; private set; }
        public RALRENOR.Units.Data.UnitKeywordStats CurrentKeywordStats { get; private set; }

        #endregion
        #region add monobehaviour entity

        /// <summary>
        /// Set to true only by the Create overload that mirrors a live Entity; CloneInto does not
        /// copy it.
        /// </summary>
        public bool Locked { get; set; }

        public float Health { get { return RuntimeData.Health; } set { RuntimeData.Health = value; } }

		public Vector3 Position { get { return RuntimeData.Position; } set { RuntimeData.Position = value; } }

		public CardName Name { get; set; }

		public string UniqueName { get; private set; }

		private IGod m_ownerGod;

		public IGod OwnerGod
		{
			get => m_ownerGod;
            set
            {
                m_ownerGod = value;
            }
        }

		/// <summary>
		/// Create sets this to the midpoint of the stat range, e.g. MinSpeed 2 and MaxSpeed 4 give
		/// 3.
		/// </summary>
		public float Speed { get; set; }
		
		public float Radius { get { return m_entityInfo.Radius; } }

		#endregion

		/// <summary>
		/// -1 by default; Create and CloneInto both reset it to -1, so a clone never carries the
		/// source's index.
		/// </summary>
		public int BattleInfoIndex = -1;

		/// <summary>
		/// RuntimeData is allocated here so that CloneInto always has a target to copy runtime
		/// values into.
		/// </summary>
		public TestEntity(string pool)
        {
            Pool = pool;
            RuntimeData=new RuntimeEntityData();
        }

		/// <summary>
		/// Takes a recycled object from AICache.SimTestEntityPool and overwrites its state with
		/// CloneInto.
		/// </summary>
		public TestEntity Clone()
		{
			var clone = AICache.SimTestEntityPool.GetObject();
			CloneInto(clone);
			return clone;
		}

		/// <summary>
		/// Copies identity, stats, speed and owner, and hands the runtime values to
		/// RuntimeData.CloneInto. It also resets the per-instance state that a pooled object may
		/// still hold: BattleInfoIndex, the modifier cache and the special behaviour.
		/// </summary>
		public void CloneInto(TestEntity clone)
		{
			clone.EntityType = EntityType;
			clone.m_entityInfo = m_entityInfo;
			clone.AttackBattleStats = AttackBattleStats;
			clone.CurrentKeywordStats = CurrentKeywordStats;
			clone.Name = Name;
			clone.UniqueName = UniqueName;
			clone.Speed = Speed;

			RuntimeData.CloneInto(clone.RuntimeData);

			clone.OwnerGod = OwnerGod;
			clone.BattleInfoIndex = -1;

			// Clearing the cache makes the clone rebuild modifiers from its own copied status
			// effects instead of sharing this entity's list.
			clone.m_attributeModifiers = null;
			clone.SpecialBehaviour = null;
			// The clone gets a fresh behaviour object from SummonPool, and the source behaviour
			// then fills it relative to the clone.
			if (SpecialBehaviour != null)
			{
				clone.SpecialBehaviour = SummonPool.GetObject();
				SpecialBehaviour.CloneInto(clone, clone.SpecialBehaviour);
            }
        }

		[System.Diagnostics.Conditional("POOL_DEBUG")]
		public void Trace(string s1, object o1 = null)
		{
		}

		/// <summary>
		/// Throws only for a FlagTower with positive z whose owner exists and is not AI; an entity
		/// with no owner always passes.
		/// </summary>
		public void Check()
		{
			if (Name == CardName.FlagTower && Position.z > 0f && OwnerGod!=null && OwnerGod.IsAI==false)
			{
				throw new Exception("bad position for tower");
			}
		}

		/// <summary>
		/// The hash code tells pooled instances with the same unique name apart; "none" is shown
		/// when there is no owner.
		/// </summary>
		public string TraceString { get
		{
			return UniqueName+" god:"+(OwnerGod!=null ? OwnerGod.ID : "none")+" pos:"+Position+" health:"+Health+" hash:"+GetHashCode();
		} }

		#region entity

		public Vector3 GetPos()
		{
			return Position;
		}

		public bool IsDestroyed()
		{
			// Zero health counts as destroyed, not just negative health.
			return Health <= 0f;
		}

		/// <summary>
		/// Only bits inside EntityTypeMask are compared, on both sides, so any flags outside the
		/// mask do not affect the match.
		/// </summary>
		public bool IsType(EntityType eType)
		{
			return (EntityType & EntityType.EntityTypeMask) == (eType & EntityType.EntityTypeMask);
		}

		public bool IsA(EntityType eType)
		{
			return RALRENOR.Entities.Entity.IsA(EntityType, eType);
		}

		public EntityType GetEntityType()
		{
			return EntityType;
		}

		#endregion
		#region status effect

		/// <summary>
		/// Dropping the cache makes the next AttributeModifiers read include the new effect.
		/// </summary>
		public void AddStatusEffect(StatusEffect statusEffect)
		{
			RuntimeData.AddStatusEffect(statusEffect);
			m_attributeModifiers = null;
		}

		public void AddStatusEffect(StatusEffectInfo statusEffectInfo)
		{
			RuntimeData.AddStatusEffect(statusEffectInfo);
			m_attributeModifiers = null;
		}

		public bool HasStatusEffect(StatusEffect statusEffect)
		{
			return RuntimeData.HasStatusEffect(statusEffect);
		}

		public override string ToString() { return EntityType + " hp:" + Health; }

		/// <summary>
		/// Fetches a RuntimeEntityData from the sim pool and resets it from the card's battle stats
		/// and the given position before building the entity.
		/// </summary>
		public static TestEntity Create(CardName cardName, Vector3 position, IGod owner, IObjectPool<TestEntity> pool)
		{
			var battleStats = _getBattleStat(cardName);
			var runtimeData = AICache.SimRuntimeEntityDataPool.GetObject();
			runtimeData.Reset(cardName,battleStats,position);
			return Create(cardName, runtimeData, owner, pool);
		}

		/// <summary>
		/// Logs an error for each missing stats asset and returns null if either one is missing;
		/// otherwise it builds through the full overload.
		/// </summary>
		public static TestEntity Create(CardName cardName, RuntimeEntityData runtimeData, IGod owner, IObjectPool<TestEntity> pool)
		{
			var type = CommonData.GetEntityType(cardName);
			var battleStats = _getBattleStat(cardName);
			if (!battleStats) {
				Debug.LogError($"could not find - UnitBattleStats {cardName}");
			}
			var keywords = _getKeywordStats(cardName);
			if (!keywords)
			{
				Debug.LogError($"could not find - UnitKeywordStats {cardName}");
			}
			
			if (battleStats && keywords)
			{
				return Create(battleStats, keywords, type, runtimeData, owner, cardName, pool);
			}
			return null;
		}

		/// <summary>
		/// Mirrors a live Entity using its current stats and type, with runtime data from the main
		/// pool rather than the sim pool, and marks the result Locked.
		/// </summary>
		public static TestEntity Create(RALRENOR.Entities.Entity e, IGod owner, IObjectPool<TestEntity> pool)
		{
			var runtimeData = AICache.MainRuntimeEntityDataPool.GetObject();
			runtimeData.Reset(e);
			var ret = Create(e.CurrentBattleStats,e.CurrentKeywordStats,e.GetEntityType(), runtimeData,owner, e.CardName, pool);
			ret.Locked = true;
            return ret;
		}

		/// <summary>
		/// Throws ArgumentNullException for a null owner. Every field is assigned because the
		/// pooled object may still hold values from an earlier use.
		/// </summary>
		public static TestEntity Create(RALRENOR.Units.Data.UnitBattleStats stats, RALRENOR.Units.Data.UnitKeywordStats keywords,
			EntityType type,RuntimeEntityData runtimeData,
			[NotNull] IGod owner,CardName cardName,IObjectPool<TestEntity> pool)
		{
			if (owner == null)
				throw new ArgumentNullException(nameof(owner));

			// Keyword flags are ORed into the type, so IsType and IsA queries see Menace and
			// Stealth.
			if (keywords.Menace)
				type |= EntityType.Menace;
			if (keywords.Stealth)
				type |= EntityType.Stealth;

			var uniqueName = stats.GoogleSheetUnitName;

			var ret = pool.GetObject();
            ret.Name=cardName;
            ret.UniqueName=uniqueName;
            ret.AttackBattleStats=stats;
            ret.CurrentKeywordStats=keywords;
            ret.EntityType = type;
            ret.m_entityInfo=CommonData.BattleSimInfo.GetEntityInfos(cardName);
            ret.Speed=(stats.MinSpeed + stats.MaxSpeed) / 2f;
            ret.RuntimeData = runtimeData;
            ret.OwnerGod=owner;
            ret.BattleInfoIndex = -1;
            ret.m_attributeModifiers = null;
            ret.SpecialBehaviour = null;

            // Exact equality includes any Menace or Stealth bits added above, so a Necromancer
            // with either keyword does not receive the summon behaviour.
            if (type == EntityType.Necromancer)
			{
				var sb = SummonPool.GetObject();
                ret.SpecialBehaviour=sb;
                sb.Reset(ret, CommonData.NecromancerSummonProperties);
			}
            
			return ret;
		}

		private static RALRENOR.Units.Data.UnitBattleStats _getBattleStat(CardName entityName)
		{
			return CommonData.GetBattleStats(entityName);
		}

		private static RALRENOR.Units.Data.UnitKeywordStats _getKeywordStats(CardName entityName)
		{
			return CommonData.GetKeywordStats(entityName);
		}

		/// <summary>
		/// Built lazily from a pooled list, which is cleared because it may hold old items. Towers
		/// take each effect's tower modifiers and units its unit modifiers. The tower test comes
		/// first, so an entity that is both gets only tower modifiers; one that is neither gets an
		/// empty list.
		/// </summary>
		public List<AttributeModifierInfo> AttributeModifiers
		{
			get
			{
				if (m_attributeModifiers == null)
				{
					m_attributeModifiers = AICache.AttributeModifiersPool.GetObject();
                    m_attributeModifiers.Clear();
					for (int i = 0; i < RuntimeData.StatusEffects.Count; i++)
					{
						var si = RuntimeData.StatusEffects[i];
						if (IsA(EntityType.Tower))
						{
							m_attributeModifiers.AddRange(si.TowerAttributeModifiers);
						}
						else if (IsA(EntityType.Unit))
						{
							m_attributeModifiers.AddRange(si.UnitAttributeModifiers);
						}
					}
				}
				return m_attributeModifiers;
			}
		}

		/// <summary>
		/// Maximum attack damage from this entity's stats against the target's full entity type.
		/// </summary>
		public float DamageAgainst(TestEntity to)
		{
			return AttackBattleStats.GetMaxAttackDamageAgainst(to.GetEntityType());
		}

		public float DamageAgainst(EntityType entityType)
		{
			return AttackBattleStats.GetMaxAttackDamageAgainst(entityType);
		}

		public float MaxRangeAgainst(TestEntity to)
		{
			return AttackBattleStats.GetMaxRangeAgainst(to.GetEntityType());
		}

		/// <summary>
		/// Returns the modifier of the given type with the largest Amount, or null when there is
		/// none. The first match is always taken, and ties keep the earlier one: amounts 0.2, 0.5,
		/// 0.5 return the first 0.5. A zero amount is logged but still considered.
		/// </summary>
		public AttributeModifierInfo GetMaxAttribute(AttributeModifier.ModifierType type)
		{
			float maxValue = 0f;
			AttributeModifierInfo maxAttInfo = null;
			foreach (var attInfo in AttributeModifiers)
			{
				if (attInfo.TypeOfModifier == type)
				{
					if (attInfo.Amount == 0f)
					{
						RALRENORLog.Error("attMod of type " + type + " has 0 for a value");
					}
					maxValue = Mathf.Max(attInfo.Amount, maxValue);
					if (maxAttInfo == null || attInfo.Amount > maxAttInfo.Amount)
					{
						maxAttInfo = attInfo;
					}
				}
			}
			return maxAttInfo;
		}

		public static void ResetInstanceCount()
		{
			s_instanceCount = 0;
		}

		/// <summary>
		/// Created on first use on each thread, because a ThreadStatic field gets no per-thread
		/// initializer.
		/// </summary>
		public static IObjectPool<Sim.SummonMinionSpecialBehaviour> SummonPool { get
		{
			if (s_summonPool == null)
			{
				s_summonPool = new CyclingPool<Sim.SummonMinionSpecialBehaviour>(() => new Sim.SummonMinionSpecialBehaviour(), 5, false);
			}

			return s_summonPool;
		} }
		
		/// <summary>
		/// Each thread has its own pool, so simulations on different threads do not share summon
		/// behaviour objects.
		/// </summary>
		[ThreadStatic]
		private static CyclingPool<Sim.SummonMinionSpecialBehaviour> s_summonPool;
		private static int s_instanceCount;
		/// <summary>
		/// Shared per-card info from CommonData.BattleSimInfo; it backs the forwarding properties
		/// and Radius.
		/// </summary>
		private Sim.EntityInfo m_entityInfo;

		#endregion
	}
}
