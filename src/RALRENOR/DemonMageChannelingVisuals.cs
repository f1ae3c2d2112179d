/*
 * Runs a channeled attack's visuals: an orb, a teleport arc, and one beam for each target.
 * ChannelStart resets the phase flags and spawns the orb hidden at the parent's arc bone. Until
 * the first ChannelTick, ChannelUpdate grows the orb along ScaleOut. That first tick shows the
 * orb, moves it to the channel position plus the vertical offset, draws the teleport arc and
 * restarts the shared timer for the ScaleIn phase. From then on, each update drops targets that
 * died or left range and refills beams up to the target cap. ChannelEnd destroys the orb and
 * unfreezes the arcs.
 */
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.Units;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RALRENOR
{
    /// <summary>
    /// A class for managing the channeling visual for the demon mage
    /// </summary>
    public class DemonMageChannelingVisuals : IChannelingVisuals
    {
        /// <summary>
        /// Prefab cloned once per ChannelStart. ScaleOut and ScaleIn are sampled at normalised time
        /// 0..1, and the result is used as the orb's uniform scale.
        /// </summary>
        public GameObject OrbVisual;
        public AnimationCurve ScaleOut;
        public AnimationCurve ScaleIn;

        private Entity m_parentEntity;
        private GameObject m_visualInstance;
        /// <summary>
        /// Refreshed on every ChannelUpdate; it is used as the teleport destination, the origin for
        /// target distances, and the centre of the damage radius.
        /// </summary>
        private Vector3 m_channelPos;

        /// <summary>
        /// Prefab for the per-target beams, cloned once per selected target.
        /// </summary>
        private ArcReactor_Arc m_arcInstance;
        private ArcReactor_Arc m_teleportArc;

        /// <summary>
        /// Its key count sets how many shape points each target beam gets.
        /// </summary>
        private AnimationCurve m_beamCurve;

        private ArcReactor_Arc m_teleportArcInstance;

        /// <summary>
        /// Maps each current target to its beam entry. The keys are what GetAffectedEntities
        /// returns, and the count is capped at the smaller of MaxTargets and the engaged count.
        /// </summary>
        private Dictionary<Entity, ArcEntry> m_pastEntities;

        private ParticleSystem m_particleEffect;

        /// <summary>
        /// m_hasMovedOrb stays false until the first ChannelTick; m_scalingIn is true from that
        /// tick until the scale-in finishes; m_hasTicked gates all target selection.
        /// </summary>
        private bool m_hasCreatedOrb = false, m_hasMovedOrb = false, m_scalingIn = false;
        private bool m_hasTicked = false;

        /// <summary>
        /// One timer shared by both scale phases. It is reset to 0 when the orb is created and
        /// again at the first tick.
        /// </summary>
        private float m_currentTime;
        private float m_timeToFirstAttack, m_timeToScaleIn;

        private float m_verticalOffset;

        /// <summary>
        /// Passed unchanged to every beam entry.
        /// </summary>
        private const float CATCH_UP_SPEED = 0.2f;
        private const float MAX_HEIGHT = 1f;

        /// <param name="orb">The visual of the orb</param>
        /// <param name="scaleOut">The curve for scaling out the visuals for when the ability first starts</param>
        /// <param name="timeToFirstAttack">The time for the visuals to full scale out</param>
        /// <param name="scaleIn">The curve for scaling the visuals after the orb has moved</param>
        /// <param name="scaleInTime">The time for the visuals to scale in outside the form</param>
        /// <param name="demonArc">The visual for the arc</param>
        /// <param name="beamCurve">The movement curve of the beams</param>
        /// <param name="particleEffect">A particle effect to play when the channel starts</param>
        /// <param name="teleportArc">The teleport effect</param>
        /// <param name="verticalOffset">A vertical offset for where the skull goes</param>
        public DemonMageChannelingVisuals(GameObject orb, AnimationCurve scaleOut, float timeToFirstAttack, AnimationCurve scaleIn, float scaleInTime,
            ArcReactor_Arc demonArc, AnimationCurve beamCurve, ParticleSystem particleEffect, ArcReactor_Arc teleportArc, float verticalOffset)
        {
            OrbVisual = orb;
            ScaleOut = scaleOut;

            m_timeToFirstAttack = timeToFirstAttack;

            ScaleIn = scaleIn;
            m_timeToScaleIn = scaleInTime;

            m_beamCurve = beamCurve;
            m_arcInstance = demonArc;
            
            m_particleEffect = particleEffect;

            m_teleportArc = teleportArc;

            m_verticalOffset = verticalOffset;
            
            // Created once and cleared on each ChannelStart, so one instance can serve repeated
            // channels.
            m_pastEntities = new Dictionary<Entity, ArcEntry>();
        }

        public override void ChannelEnd()
        {
            // Unity's boolean conversion is false for destroyed objects, so this and the arc
            // checks below also skip already-destroyed instances.
            if (m_visualInstance)
            {
                // The teleport arc and any target beams created while the orb existed are children
                // of the orb, so they go with it.
                Object.Destroy(m_visualInstance);
            }

            // Clearing these stops any later ChannelUpdate from scaling or targeting. The target
            // map is left filled, so GetAffectedEntities still reports the last targets until the
            // next start.
            m_scalingIn = false;
            m_hasTicked = false;

            foreach (var v in m_pastEntities.Values)
            {
                if (v.GetArc())
                {
                    v.GetArc().freeze = false;
                }
            }

            if (m_teleportArcInstance)
            {
                m_teleportArcInstance.freeze = false;
            }
        }

        /// <summary>
        ///     Hides the demon mage particle effect outside of the battle.
        /// </summary>
        public void SignalHideBaby()
        {
            if (m_particleEffect)
            {
                // _createOrb reactivates and replays this effect on the next ChannelStart.
                m_particleEffect.Stop();
                m_particleEffect.gameObject.SetActive(false);
            }
        }

        public override void ChannelStart(Entity parentEntity, Vector3 channelingPos)
        {
            // Resets every phase flag, so a reused instance restarts at the scale-out phase.
            m_hasCreatedOrb = false;
            m_hasMovedOrb = false;
            m_scalingIn = false;
            m_hasTicked = false;
            
            m_channelPos = channelingPos;
            m_parentEntity = parentEntity;
            
            if (!m_hasCreatedOrb)
            {
                _createOrb();
            }

            // Clears the previous channel's targets before any selection can happen.
            m_pastEntities.Clear();

            // Posted on the orb instance, so the sound is tied to the orb object.
            AkSoundEngine.PostEvent("Play_Demon_Mage_Orb_Local", m_visualInstance);

        }

        public override void ChannelUpdate(float deltaTime, Entity[] engagedEntities, int numEngaged, Vector3 channelPos)
        {
            m_channelPos = channelPos;

            if (!m_hasMovedOrb)
            {
                m_currentTime += deltaTime;
                
                // Normalised time, clamped to 1. For example, with timeToFirstAttack 0.5 and 0.25
                // s elapsed, ScaleOut is sampled at 0.5.
                float percentage = Mathf.Min(m_currentTime / m_timeToFirstAttack, 1);

                percentage = ScaleOut.Evaluate(percentage);

                if (m_visualInstance)
                {
                    m_visualInstance.transform.localScale = new Vector3(percentage, percentage, percentage);
                }
            }
            else if (m_scalingIn)
            {
                m_currentTime += deltaTime;
                
                float percentage = Mathf.Min(m_currentTime / m_timeToScaleIn, 1);

                // The frame that reaches the end still samples ScaleIn at 1, so the orb ends on
                // the curve's final value; after that, no branch changes the scale.
                if (percentage >= 1)
                {
                    m_scalingIn = false;
                }

                percentage = ScaleIn.Evaluate(percentage);

                if (m_visualInstance)
                {
                    m_visualInstance.transform.localScale = new Vector3(percentage, percentage, percentage);
                }
            }

            if (m_hasTicked)
            {
                // Invalid targets are removed first, so their slots can be refilled in the same
                // frame.
                _ensureEntitiesValid();

                // For example, MaxTargets 3 with 2 engaged entities allows at most 2 beams.
                if (m_pastEntities.Count < Mathf.Min(m_parentEntity.CurrentBattleStats.MaxTargets, numEngaged))
                {
                    _selectNewEntity(engagedEntities, numEngaged);
                }

                // Advances each beam by deltaTime, iterating over a copied array rather than the
                // live dictionary values.
                foreach (var player in m_pastEntities.Values.ToArray())
                {
                    player.Update(deltaTime);
                }
            }
        }

        public override void ChannelTick()
        {
            // Only the first tick of a channel does anything; later ticks find m_hasMovedOrb set
            // and return.
            if (!m_hasMovedOrb)
            {
                m_hasMovedOrb = true;

                if (m_visualInstance)
                {
                    m_visualInstance.gameObject.SetActive(true);
                }

                Vector3 modifiedChannelPos = m_channelPos;
                
                modifiedChannelPos.y += m_verticalOffset;

                m_teleportArcInstance = Object.Instantiate(m_teleportArc);
                // A two-point arc from the parent's bone (index 0) to the raised channel position
                // (index 1). The cast below requires the parent to be a Unit.
                m_teleportArcInstance.shapePoints = new Vector3[2];
                
                m_teleportArcInstance.shapePoints[1] = modifiedChannelPos;
                m_teleportArcInstance.shapePoints[0] = ((Unit) m_parentEntity).GetBonePositionForArc();
                m_teleportArcInstance.gameObject.SetActive(true);

                if (m_visualInstance)
                {
                    m_visualInstance.transform.position = modifiedChannelPos;

                    // Parented to the orb, so destroying the orb in ChannelEnd removes it too.
                    m_teleportArcInstance.transform.parent = m_visualInstance.transform;
                }
                AkSoundEngine.PostEvent("Play_Demon_Mage_Orb_Teleported", m_visualInstance);
                // Restarts the shared timer, so ScaleIn begins from 0.
                m_currentTime = 0;

                m_scalingIn = true;
                m_hasTicked = true;
            }
        }

        public override Entity[] GetAffectedEntities()
        {
            return m_pastEntities.Keys.ToArray();
        }

        private void _createOrb()
        {
            // The orb spawns inactive at the bone and is attached to the parent with its world
            // position kept (SetParent with true).
            Vector3 channelPosition = ((Unit) m_parentEntity).GetBonePositionForArc();
            m_visualInstance = Object.Instantiate(OrbVisual, channelPosition, Quaternion.identity);
            m_visualInstance.gameObject.SetActive(false);
            
            m_visualInstance.transform.SetParent(m_parentEntity.transform, true);

            if (m_particleEffect)
            {
                m_particleEffect.gameObject.SetActive(true);
                m_particleEffect.Play();
            }

            m_hasCreatedOrb = true;
            m_currentTime = 0;
        }

        private void _ensureEntitiesValid()
        {
            // The keys are copied because removing entries while enumerating Keys directly would
            // throw.
            Entity[] entities = m_pastEntities.Keys.ToArray();

            for (var i = 0; i < entities.Length; ++i)
            {
                Entity entity = entities[i];
                if (!_isValidTarget(entity))
                {
                    // The beam is unfrozen before its entry is dropped.
                    m_pastEntities[entity].GetArc().freeze = false;
                    m_pastEntities.Remove(entities[i]);
                }
            }
        }

        private void _selectNewEntity(Entity[] engagedEntities, int numEngaged)
        {
            // Adds one target per pass until the cap is reached.
            while (m_pastEntities.Count < Mathf.Min(m_parentEntity.CurrentBattleStats.MaxTargets, numEngaged))
            {
                Entity chosenEntity = null;
                float smallestDistance = float.MaxValue;
                for (int i = 0; i < numEngaged; ++i)
                {
                    if (!m_pastEntities.ContainsKey(engagedEntities[i]))
                    {
                        float checkDistance = MathUtil.DistanceXZ(engagedEntities[i].GetPos(), m_channelPos);
                        // The first unused candidate is taken. A later one replaces it only if it
                        // is strictly nearer in XZ and not lower priority. For example, if A is
                        // first at distance 5 and B, at 3, is not lower priority, B wins; a
                        // lower-priority C at 1 would not replace B.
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
                    ArcReactor_Arc instance = Object.Instantiate(m_arcInstance);
                    // The beam lives under the orb when one exists, otherwise under the parent
                    // entity.
                    Transform parent = m_parentEntity.transform;

                    if (m_visualInstance)
                    {
                        parent = m_visualInstance.transform;
                    }

                    instance.transform.SetParent(parent);
                    instance.shapePoints = new Vector3[m_beamCurve.keys.Length];

                    // setParent calls are required to ensure the beam spawns in the correct localspace

                    m_pastEntities.Add(
                        chosenEntity,
                        new ArcEntry(
                            instance,
                            chosenEntity,
                            (m_visualInstance ? null : m_parentEntity) as Unit,
                            m_beamCurve, MAX_HEIGHT, CATCH_UP_SPEED, m_visualInstance ? parent : null));

                    instance.gameObject.SetActive(true);
                }
            }
        }

        private bool _isValidTarget(Entity entity)
        {
            // Valid means not destroyed and within DamageRadius of the channel position on the XZ
            // plane.
            return !entity.IsDestroyed() && MathUtil.WithinRangeXZ(m_channelPos, entity.GetPos(), 0f, m_parentEntity.CurrentBattleStats.DamageRadius);
        }
    }
}
