/*
 * Draws one beam from the lich to each of up to MaxTargets engaged entities and heals the lich per
 * target on each tick. ChannelStart binds the lich, clears old targets and starts the loop sound.
 * Each ChannelUpdate drops targets that fail the optional predicate, adds the nearest unused
 * candidates and advances every beam. ChannelEnd unfreezes the beams and stops the sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.Units;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace RALRENOR
{
    /// <summary>
    /// A class for managing the channeling visual for the Lich.
    /// </summary>
    public class LichChannelingVisuals : IChannelingVisuals
    {
        /// <summary>
        /// Passed unchanged to every beam entry.
        /// </summary>
        private float m_maxHeight,
                      m_catchUpSpeed;

        /// <summary>
        /// Prefab cloned once per selected target.
        /// </summary>
        private ArcReactor_Arc m_lichBeam;

        /// <summary>
        /// Its key count sets how many shape points each beam gets.
        /// </summary>
        private AnimationCurve m_heightCurve;

        /// <summary>
        /// Maps each current target to its beam entry. Its count drives both the cap check and the
        /// heals per tick.
        /// </summary>
        private Dictionary<Entity, ArcEntry> m_pastEntities;

        private Transform m_particleTarget;

        private Lich m_parentLich;

        /// <summary>
        /// When null, the validity pass never removes a target.
        /// </summary>
        private Func<Entity, Boolean> m_isValidTarget;

        /// <param name="lichBeam">The beam the visuals are based off</param>
        /// <param name="curve">The curve the nodes use</param>
        /// <param name="maxHeight">The maximum height of the beams</param>
        /// <param name="catchUpSpeed">The speed at which the beams move</param>
        /// <param name="isValidTarget">A function that returns if a given entity is a valid target.</param>
        public LichChannelingVisuals(ArcReactor_Arc lichBeam, AnimationCurve curve, 
            float maxHeight, float catchUpSpeed = 0.2f, Func<Entity, Boolean> isValidTarget = null)
        {
            m_maxHeight = maxHeight;
            m_heightCurve = curve;
            m_lichBeam = lichBeam;

            m_catchUpSpeed = catchUpSpeed;

            m_isValidTarget = isValidTarget;

            m_pastEntities = new Dictionary<Entity, ArcEntry>();
        }

        public override void ChannelEnd()
        {
            foreach (var v in m_pastEntities.Values)
            {
                // Comparing with null through UnityEngine.Object also treats a destroyed arc as
                // null.
                if (v.GetArc() != null)
                {
                    v.GetArc().freeze = false;
                }
            }

            // Null until ChannelStart has run, so no stop event is posted before a start.
            if (m_parentLich != null)
            {
                AkSoundEngine.PostEvent("Stop_Lich_Attack_Loop", m_parentLich.gameObject);
            }
        }
        
        public override void ChannelTick()
        {
             // Runs only on non-master clients and calls Heal once per current target. For
             // example, 3 targets with LifestealAmount 5 give three heals of 5.
             if (!PhotonNetwork.isMasterClient && m_parentLich)
             {
                 for (Int32 i = 0; i < m_pastEntities.Count; ++i)
                 {
                     m_parentLich.Heal(m_parentLich.OwnerGod, 
                         m_parentLich.CurrentKeywordStats.LifestealAmount, 
                         m_parentLich.GetEntityType());
                 }
             }
        }

        public override void ChannelStart(Entity parentEntity, Vector3 startPos)
        {
            // Throws InvalidCastException if the parent is not a Lich.
            m_parentLich = (Lich)parentEntity;
            m_particleTarget = m_parentLich.ParticleAttractPoint;

            m_pastEntities.Clear();

            AkSoundEngine.PostEvent("Play_Lich_Attack_Loop", m_parentLich.gameObject);
        }

        public override void ChannelUpdate(float deltaTime, Entity[] engagedEntities, int numEngaged, Vector3 channelPos)
        {
            // The keys are copied so entries can be removed inside the loop.
            Entity[] entities = m_pastEntities.Keys.ToArray();
            for (var i = 0; i < entities.Length; ++i)
            {
                Entity entity = entities[i];
                if (m_isValidTarget != null && !m_isValidTarget.Invoke(entity))
                {
                    m_pastEntities[entity].GetArc().freeze = false;
                    m_pastEntities.Remove(entities[i]);
                }
            }

            // Uses the same selection rule as the cap loop in the other visuals: the first unused
            // entity, replaced only by one strictly nearer in XZ that is not lower priority.
            while (m_pastEntities.Count < Mathf.Min(m_parentLich.CurrentBattleStats.MaxTargets, numEngaged))
            {
                Entity chosenEntity = null;
                float smallestDistance = float.MaxValue;
                for (int i = 0; i < numEngaged; ++i)
                {
                    if (!m_pastEntities.ContainsKey(engagedEntities[i]))
                    {
                        float checkDistance = MathUtil.DistanceXZ(engagedEntities[i].GetPos(), channelPos);
                        if (chosenEntity == null)
                        {
                            chosenEntity = engagedEntities[i];
                            smallestDistance = checkDistance;
                        }
                        else if (checkDistance < smallestDistance && EntityUtil.isNotLowerPriority(engagedEntities[i], chosenEntity))
                        {
                            chosenEntity = engagedEntities[i];
                            smallestDistance = checkDistance;
                        }
                    }
                }

                if (chosenEntity != null)
                {
                    // Initialize and setup the arc for this target
                    ArcReactor_Arc instance = Object.Instantiate(m_lichBeam);
                    // Beams hang under the lich and their entries receive the lich as the source
                    // Unit.
                    instance.transform.SetParent(m_parentLich.transform);
                    instance.shapePoints = new Vector3[m_heightCurve.keys.Length];

                    m_pastEntities.Add(chosenEntity,
                        new ArcEntry(instance, chosenEntity, m_parentLich, m_heightCurve, m_maxHeight, m_catchUpSpeed, null));

                    instance.gameObject.SetActive(true);
                }
            }

            // Advances each beam by deltaTime over a copied array of entries.
            foreach (var player in m_pastEntities.Values.ToArray())
            {
                player.Update(deltaTime);
            }
        }

        public override Entity[] GetAffectedEntities()
        {
            return m_pastEntities.Keys.ToArray();
        }
    }
}
