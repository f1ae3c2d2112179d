/*
 * Plays a Wwise impact sound chosen by what hit what, and mirrors it to other clients. A
 * serialized table maps entity types to an attack sound kind and a hit sound kind. Awake re-keys
 * that table by each type masked with TypeMask, and lookups then index it directly by the source
 * type and by the hit entity's GetSpecificEntityType. PlayAudioEvent plays the sound locally; on
 * the master client it also sends the source type and hit entity id through NetworkManager, whose
 * handler, registered in Start, resolves the entity and plays the same pair. Event names are built
 * from the two sound kinds and cached per pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR.Audio
{
    public class CombatImpactAudioManager : SerializedMonoBehaviour
    {
        public static CombatImpactAudioManager Instance
        {
            get;
            private set;
        }

        public enum EntityAudioType
        {
            Default,
            Arrow,
            Flesh,
            Bone,
            Ice,
            Metal,
            Ooze,
            Stone,
            Sword,
            Punch,
            Ignore
        }

        public struct EntityAudioHitPair 
        { 
            public EntityAudioType AttackAudioType; 
            public EntityAudioType HitAudioType; 
        }

        /// <summary>
        /// Authored mapping; it is read only once, in Awake.
        /// </summary>
        public Dictionary<EntityType, EntityAudioHitPair> EntityTypes;

        private Dictionary<EntityType, EntityAudioHitPair> m_specificEntityTypes;
        private Dictionary<KeyValuePair<EntityAudioType, EntityAudioType>, string> m_audioStringsCache;

        public void Awake()
        {
            // Singleton: a second instance throws instead of replacing the first.
            if (Instance != null)
            {
                throw new Exception("More than one combatimpactaudio game object present. There should only be one HIGHLANDER and stuff.");
            }
            m_audioStringsCache = new Dictionary<KeyValuePair<EntityAudioType, EntityAudioType>, string>();
            Instance = this;

            m_specificEntityTypes = new Dictionary<EntityType, EntityAudioHitPair>();

            // Convert a general entity type to a specific entity
            var keys = EntityTypes.Keys.ToArray();
            for (int i = 0; i < keys.Length; ++i)
            {
                // If two authored keys mask to the same value, the one later in key order
                // overwrites the earlier one.
                EntityType key = keys[i] & EntityType.TypeMask;
                m_specificEntityTypes[key] = EntityTypes[keys[i]];
            }
        }

        public void Start()
        {
            NetworkManager.Instance.RegisterCombatImpactAudioHandler(_playAudioClipClient);
        }

        public void OnDestroy()
        {
            NetworkManager.Instance.RemoveCombatImpactAudioHandler(_playAudioClipClient);
        }

        public void PlayAudioEvent(EntityType sourceType, Entity hitEntity)
        {
            if (sourceType == EntityType.None)
            {
                return;
            }

            var hitType = hitEntity.GetSpecificEntityType();

            // The indexer throws KeyNotFoundException when a type has no entry, so every source
            // type and hit type that reaches this point must be in the table.
            EntityAudioHitPair sourceEntityAudioPair = m_specificEntityTypes[sourceType];
            EntityAudioHitPair hitEntityAudioPair = m_specificEntityTypes[hitType];

            // Ignore on either side cancels both local playback and the network broadcast.
            if (sourceEntityAudioPair.AttackAudioType == EntityAudioType.Ignore
                ||
                hitEntityAudioPair.HitAudioType == EntityAudioType.Ignore)
            {
                return;
            }

            // Only the master broadcasts; other clients still play their own call locally below.
            if (PhotonNetwork.isMasterClient)
            {
                NetworkManager.Instance.NotifyClientsOfCombatImpactAudio(sourceType, hitEntity.NetId);
            }

            _playAudioClip(sourceEntityAudioPair, hitEntityAudioPair, hitEntity);
        }

        private void _playAudioClipClient(EntityType sourceType, int netId)
        {
            Entity hitEntity = EntityManager.Instance.GetEntityWithId(netId);
            // The entity may already be gone or unknown on this client, and in that case nothing
            // plays.
            if (hitEntity == null)
            {
                return;
            }
            EntityType targetType = hitEntity.GetSpecificEntityType();

            // There is no Ignore check here; the master only broadcasts pairs that already passed
            // that check.
            EntityAudioHitPair sourceEntityAudioPair = m_specificEntityTypes[sourceType];
            EntityAudioHitPair hitEntityAudioPair = m_specificEntityTypes[targetType];

            _playAudioClip(sourceEntityAudioPair, hitEntityAudioPair, hitEntity);
        }

        private void _playAudioClip(EntityAudioHitPair source, EntityAudioHitPair target, Entity sourceObj)
        {
            var keyPair = new KeyValuePair<EntityAudioType, EntityAudioType>(source.AttackAudioType, target.HitAudioType);

            string result;
            if (m_audioStringsCache.ContainsKey(keyPair) == false)
            {
                // For example, Arrow against Flesh gives Play_Arrow_Hits_Flesh; caching avoids
                // rebuilding the string on every impact.
                result = "Play_" + (source.AttackAudioType) + "_Hits_" + (target.HitAudioType);
                m_audioStringsCache[keyPair] = result;
            }
            else
            {
                result = m_audioStringsCache[keyPair];
            }
            // Posted on the hit entity's GameObject, which both callers pass in as sourceObj.
            AkSoundEngine.PostEvent(result, sourceObj.gameObject);
        }
    }
}
