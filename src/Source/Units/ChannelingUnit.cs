/*
 * Base class for units that channel an attack onto one spot and stream the effect to clients. The
 * master client calls SignalChannelStart and SignalChannelEnd, which send unit RPCs; _onRPCEvent
 * routes them to StartChannelVisuals and EndChannelVisuals. Non-master clients then hold the
 * channel state. They fix a channel position near the target, re-query enemy entities of the
 * target type within the damage radius every frame, and pass the live ones to the
 * IChannelingVisuals instance together with a tick timer. On the master client,
 * StartChannelVisuals only reads the start data, and none of the visuals run.
 */
using System.Collections.Generic;
using RALRENOR.Projectiles;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.UI;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Units.Goals;

namespace RALRENOR.Units
{
    public class ChannelingUnit : Unit
    {
        public override void Start()
        {
            base.Start();
            m_channeling = false;
            m_channelHasTicked = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (m_visualsInstance != null)
            {
                // Ends any running effect when the unit goes away.
                m_visualsInstance.ChannelEnd();
            }
        }

        public override void Update()
        {
            base.Update();

            // Client streams channeling visuals locally
            if (!PhotonNetwork.isMasterClient)
            {
                if (m_channeling)
                {
                    // This branch runs only between a StartChannel and an EndChannel RPC on a
                    // non-master client.
                    float deltaTime = Time.deltaTime;

                    // The position follows the target until the first tick and stays fixed after
                    // that.
                    _updateChannelingPosition();
                    
                    // Update targets
                    m_engagedEntites = EntityManager.Instance.GetEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), m_channelPos, CurrentBattleStats.DamageRadius, m_targetType);
                    
                    // Visuals
                    if (m_visualsInstance != null)
                    {
                        // The first tick comes after TimeToFirstAttacksAvg, and each later tick
                        // after a fresh TimeBetweenAttacksRandom value.
                        m_timeUntilNextAttack -= deltaTime;
                        // Clean any destroyed entities first
                        _filterEngagedEntities();
                        // The visuals receive the shared buffer and its count instead of the raw
                        // query result, so they are never given null or destroyed entries.
                        m_visualsInstance.ChannelUpdate(deltaTime, s_filteredEntities, s_numFilteredEntities, m_channelPos);

                        if (m_timeUntilNextAttack <= 0f)
                        {
                            m_channelHasTicked = true;
                            m_timeUntilNextAttack = CurrentBattleStats.TimeBetweenAttacksRandom;
                            m_visualsInstance.ChannelTick();
                        }
                    }
                }
            }
        }

        private void _filterEngagedEntities()
        {
            // s_filteredEntities is static, so all channeling units share and overwrite it. Its
            // contents hold only until the next call from any instance, and entries past the count
            // are left over from earlier calls.
            s_numFilteredEntities = 0;
            
            for(int i = 0; i < m_engagedEntites.Count; i++)
            {
                var entity = m_engagedEntites[i];
                if (entity && !entity.IsDestroyed())
                {
                    s_filteredEntities[s_numFilteredEntities++] = entity;
                }
            }
        }

        // Master client code to perform the actual channels
        public void SignalChannelStart(Entity target, EntityType targetType)
        {
            // The payload order, the target type as a varint and then the target's net id, must
            // match the reads in StartChannelVisuals. The target must not be null.
            GameNetWriter writer = _getRPCWriter((byte)UnitRPC.StartChannel);
            writer.WriteVarInt((int)targetType);
            writer.WriteNetId(target.NetId);
            _sendRPC((byte)UnitRPC.StartChannel);
        }

        public void SignalChannelEnd()
        {
            _sendRPC((byte)UnitRPC.EndChannel);
        }
        
        public virtual Vector3 GetBestPositionForPlacement(Entity engagedEntity)
        {
            if (engagedEntity == null)
            {
                return GetPos();
            }

            // The result sits ChannelingOffset units from the target, on the side facing this
            // unit. For example, unit at (0,0,0), target at (10,0,0) and offset 2 give direction
            // (-1,0,0) and position (8,0,0). If the two positions coincide, the normalised
            // direction is zero and the target's own position is returned.
            Vector3 bestPos = engagedEntity.GetPos();
            Vector3 distanceFrom = (GetPos() - bestPos);
            distanceFrom = distanceFrom.normalized;
            return bestPos + (distanceFrom * CurrentBattleStats.ChannelingOffset);
        }

        // Client cares of what happens after this point to stream visual
        public virtual void StartChannelVisuals( GameNetReader data )
        {
            // Both values are read on every client, master included, so the reader is consumed the
            // same way whichever branch follows.
            m_targetType = (EntityType)data.ReadVarInt();
            int targetId = data.ReadNetId();

            // Clients stream their channeling visuals
            if (!PhotonNetwork.isMasterClient)
            {
                m_channeling = true;
                m_bestTargetEntity = EntityManager.Instance.GetEntityWithId(targetId);
                _updateChannelingPosition();
                m_engagedEntites = EntityManager.Instance.GetEntitiesOfGodWithinRange(OwnerGod.GetOpponent(), m_channelPos, CurrentBattleStats.DamageRadius, m_targetType);

                if (m_visualsInstance != null)
                {
                    m_visualsInstance.ChannelStart(this, m_channelPos);
                }

                m_timeUntilNextAttack = CurrentBattleStats.TimeToFirstAttacksAvg;
            }
        }

        public virtual void EndChannelVisuals()
        {
            // Clients stream their channeling visuals
            if (!PhotonNetwork.isMasterClient)
            {
                m_channeling = false;
                if (m_visualsInstance != null)
                {
                    m_visualsInstance.ChannelEnd();
                }
                // Reset so that the next channel's position follows its target again until its
                // first tick.
                m_channelHasTicked = false;
            }
        }
       
        protected override bool _onRPCEvent( byte eventId, GameNetReader data)
        {
            Unit.UnitRPC unitEvent = (UnitRPC)eventId;

            // The base handler runs for every id first. The two channel ids then return true
            // whatever the base handler reported, and any other id passes its result through.
            bool isEvent = base._onRPCEvent(eventId, data);
            switch (unitEvent)
            {
                case UnitRPC.StartChannel:
                    StartChannelVisuals( data );
                    return true;
                case UnitRPC.EndChannel:
                    EndChannelVisuals();
                    return true;
                       

                default:
                    return isEvent;
            }
        }

        #region Private Methods
        private void _updateChannelingPosition()
        {
            // Self target props don't move.
            // Projectiles that already got fired don't move either (simulated projectiles don't know what they were targetting originally, and some projectiles might just not have a target at all)
            if (!m_channelHasTicked)
            {
                // Self-targeting units channel on their own position; otherwise the spot comes
                // from GetBestPositionForPlacement for the stored target.
                m_channelPos = this.HasAttackModifier(AttackModifier.SelfTarget) 
                    ? GetPos() 
                    : GetBestPositionForPlacement(m_bestTargetEntity);
            }
        }
        #endregion
        public bool CanAttack(Entity entity)
        {
            // An entity qualifies only if it is targetable and not flagged as untargetable by
            // projectiles.
            return entity.Targetable && !entity.CurrentKeywordStats.UntargetableByProjectiles;
        }

#region Fields
#region Channeling
        protected IChannelingVisuals    m_visualsInstance;
        protected bool                  m_channeling;
        /// <summary>
        /// Set on the first tick; it freezes m_channelPos for the rest of the channel.
        /// </summary>
        protected bool                  m_channelHasTicked;

        private ProjectileAttackParam   m_attackParam;
        private EntityType              m_targetType;
        /// <summary>
        /// Rebuilt every frame while a client is channeling.
        /// </summary>
        private List<Entity>            m_engagedEntites;
        private Entity                  m_bestTargetEntity;
        // Timers
        private float                   m_timeUntilNextAttack;
        private Vector3                 m_channelPos;
        // Constraint checks
        private static Entity[]         s_filteredEntities = new Entity[128];
        private static int              s_numFilteredEntities = 0;
#endregion
        #endregion
    }
}
