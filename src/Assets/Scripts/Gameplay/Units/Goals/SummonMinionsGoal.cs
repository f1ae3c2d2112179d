/*
 * Lets a unit summon a formation of minions. CanBegin waits for a free slot under the minion cap
 * and an expired summon timer. The "summonStarted" animation event spawns the minions, and
 * "summonFinished" lets the goal end. Each Update picks a target and passes it to every minion in
 * the list shared with the creator. End restarts the summon timer, and each spawned minion's death
 * callback removes it from the list and lowers the count.
 */
using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// When there is currently a positive number of summoning charges, this goal handles the spawning of
    /// the summons and tracking current number of spawns in a group. Since these units are of a type that would
    /// spawn outside of the SetupPhase, their group is set to an empty string by default in their
    /// component.
    /// </summary>
    internal class SummonMinionsGoal : BaseUnitGoal, IAnimEventListener
    {
        private static int SUMMON_HASH = -876152609;
        private SummonProperties m_summonProperties;
        private bool m_hasFinishedSummon;
        /// <summary>
        /// Creator-supplied list of live minions; this goal adds spawns to it and death callbacks
        /// remove them.
        /// </summary>
        private List<SummonedMinion> m_spawnList;

        private Entity m_target;

        public SummonMinionsGoal(Entity owner, ref SummonProperties summonProperties, ref List<SummonedMinion> spawnList)
            : base(owner, false)
        {
            m_summonProperties = summonProperties;
            m_spawnList = spawnList;
            // Sets m_canFollow on construction.
            m_canFollow = true;
        }

        public override bool CanInterrupt()
        {
            return m_unit.IsDead() || m_hasFinishedSummon;
        }

        public override bool CanBegin()
        {
            // Requires the load-balancer step, the count below minionCountMax and timeToNextSummon
            // at or below zero. For example, with a max of 5 and a count of 5, the goal cannot
            // begin.
            return m_unit.IsOnLoadBalancerStep() && base.CanBegin() && !(m_summonProperties.currentMinionCount >= m_summonProperties.minionCountMax) && m_summonProperties.timeToNextSummon <= 0;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            m_hasFinishedSummon = false;
            m_unit.Renderer.SetAnim(SUMMON_HASH, 1f, shouldForce: false);
            m_unit.PathStop();
            // Pathing is disabled here in addition to being stopped.
            m_unit.PathDisable();
            m_unit.Renderer.AddAnimEventListener("summonStarted", this);
            m_unit.Renderer.AddAnimEventListener("summonFinished", this);
            m_target = null;
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && !m_hasFinishedSummon;
        }

        public override void Update(float delta)
        {
            // Prefers the best unit by path distance, without needing line of sight, and falls
            // back to the best tower.
            m_target = m_unit.GetBestUnitToAttack(GetCachedAgentType(), null, requiresLineOfSight: false, usePathDistance: true);
            if (m_target == null)
            {
                m_target = m_unit.GetBestTowerToAttack(GetCachedAgentType(), false, true);
            }
            if (m_target)
            {
                for (int i = 0; i < m_spawnList.Count; i++)
                {
                    m_spawnList[i].SetTarget(m_target);
                }
            }
        }

        public virtual void EventTriggered(string eventName)
        {
            if (eventName == "summonStarted")
            {
                // Minions are spawned only while the owner is fighting; otherwise the animation
                // plays without summoning.
                if (Owner && Owner.OwnerIsFighting)
                {
                    _summonMinions();
                }
            }
            else if (eventName == "summonFinished")
            {
                m_hasFinishedSummon = true;
            }
        }

        public override void End()
        {
            base.End();
            // The cooldown restarts when the goal ends, whether or not minions were actually
            // spawned.
            m_summonProperties.timeToNextSummon = m_summonProperties.summonTimer;
            m_unit.Renderer.RemoveAnimEventListener("summonStarted", this);
            m_unit.Renderer.RemoveAnimEventListener("summonFinished", this);
        }

        private void _summonMinions()
        {
            int numToSpawn = m_summonProperties.GetNumMinionsToSpawn();

            EntitySpawnOptions options = new EntitySpawnOptions(m_summonProperties.Minion, m_unit.GetPos());
            options.NeedsFormation = true;
            options.FormationPrefab = m_summonProperties.Formation.name;
            options.NumToSpawn = numToSpawn;
            options.FormationOrient = EntitySpawnOptions.FormationOrientation.Specified;
            options.FormationDirection = m_unit.transform.forward;
            // Reserves one net id block sized to the number of spawns.
            options.NetId = NetManager.Instance.AssignNetIdForServer(options.NumToSpawn);
            // Writes the summoner's NetId into the spawn parameters so each minion knows its
            // spawner.
            options.InstanceParams.WriteNetId(m_unit.NetId); //tell the spawns who their "spawner" is
            
            EntityManager.Instance.SpawnEntities(m_unit.OwnerGod, options, _onEntitiesSpawned);

            // The count rises as soon as the spawn is requested, before the spawned callback runs.
            m_summonProperties.currentMinionCount += numToSpawn;
        }

        private void _onEntitiesSpawned(GameObject[] spawns)
        {
            for (int i = 0; i < spawns.Length; i++)
            {
                var summonedMinion = spawns[i].GetComponent<SummonedMinion>();
                // On death, the minion is removed from the shared list and the count drops by one,
                // freeing a slot for CanBegin.
                summonedMinion.AddCallback(Entity.EntityCallbackType.DEATH, new EntityCallback(Entity.EntityCallbackType.DEATH, (Entity entity, float floatVal) =>
                {
                    m_spawnList.Remove(entity as SummonedMinion);
                    m_summonProperties.currentMinionCount -= 1;
                }, EntityType.Any, null));
                summonedMinion.SetLevel(m_unit.GetLevel());
                m_spawnList.Add(summonedMinion);
                m_unit.UnitGroup.AddUnit(summonedMinion);
            }
        }
    }
}
