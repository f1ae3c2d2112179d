using System;
using System.Collections.Generic;
using RALRENOR.AI;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR {
/// <summary>
/// This manages which status effects are sent to the client, such that each of them have an associated byte-sized ID
/// </summary>
public class StatusEffectClientManager : MonoBehaviour {
    /// <summary>
    /// Status effects in here can be sent to the client by the host issueing a RPC on the NetManager network manager script
    /// </summary>
    private SortedList<string, StatusEffect> m_statusEffects;
    
    /// <summary>
    /// The single live instance, set in Awake.
    /// </summary>
    public static StatusEffectClientManager Instance { get; private set; }
    public void Awake() {

        // Awake throws on a second instance, so only one of these components may exist in a scene
        // at once.
        if (Instance != null) {
            throw new Exception ("More than one StatusEffectClientManager game object present. There should only be one.");
        }
        Instance = this;
    }

    private void Start() {
        // this is the networking manager.
        NetworkManager.Instance.RegisterStatusEffectHandler(_clientUpdateStatusEffect);
        
        // The handler is registered first, then the table is filled once here and not rebuilt
        // afterwards.
        _setupStatusEffects();
    }

    private void OnDestroy() {
        NetworkManager.Instance.RemoveStatusEffectHandler(_clientUpdateStatusEffect);
    }

    /// <summary>
    /// Helper function to abstract all the logic for trigger a status effect on a specific entity. You should call this function rather than notifying clients yourself.
    /// Only the host should use this function, since it interacts with the networking manager
    /// </summary>
    /// <param name="entityID"></param>
    /// <param name="effect"></param>
    /// <param name="toAdd"></param>
    /// <param name="entType"></param>
    public void UpdateStatusEffect(int entityID, StatusEffect effect, bool toAdd, EntityType entType = EntityType.Invalid) {
        // Only the host may broadcast; any other caller gets a warning and nothing is sent.
        if (!PhotonNetwork.isMasterClient) {
            Debug.LogWarning("Cant add status effect when not client");
            return;
        }

        // The wire id is the effect's position in a list sorted by EffectName, so host and clients
        // must build the same set of names for an id to mean the same effect on both sides.
        int index = _getIndexOfStatusEffect(effect);
        NetworkManager.Instance.NotifyClientsOfStatusEffectUpdate(entityID, index, toAdd, entType);
    }

    /// <summary>
    /// This function is run by the status effect script if a client "registers" its self with the network manager. This is just how the handler is setupa.
    /// </summary>
    /// <param name="entityID"></param>
    /// <param name="index"></param>
    /// <param name="toAdd"></param>
    /// <param name="entType"></param>
    private void _clientUpdateStatusEffect(int entityID, int index, bool toAdd, EntityType entType) {
        // The host returns here, so a broadcast only changes state on the other clients.
        if (PhotonNetwork.isMasterClient) {
            return;
        }
        
        Entity entity = null;
        // -1 stands for no entity, and nothing is applied then; a lookup that yields null is
        // ignored the same way.
        if (entityID != -1) {
            entity = EntityManager.Instance.GetEntityWithId(entityID);
        }

        if (entity != null) {
            // index comes straight from the host and is not range-checked here; it must be valid
            // in this client's sorted table.
            var effect = m_statusEffects.Values[index];
            if (toAdd) {
                entity.AddStatusEffect(effect, entType);
            }
            else {
                
                //it could be a non indefinate one meant to just make stats, e.g. volatile gas, we need to be added on client ASAP
                if (effect.Indefinite){
                    // Removal messages for effects that are not Indefinite are dropped on the
                    // client.
                    entity.RemoveStatusEffect(effect);
                }
            }
        }
    }

    /// <summary>
    /// A method to get the key associated with a status effect. We could have a more  complex encryption here, but a simple index will likely suffice.
    /// </summary>
    /// <param name="effect"></param>
    /// <returns></returns>
    private int _getIndexOfStatusEffect(StatusEffect effect) {
        
        // IndexOfKey returns -1 for a name that was never registered in _setupStatusEffects.
        int index = m_statusEffects.IndexOfKey(effect.EffectName);
        
        // Byte.MaxValue/2 is 255/2 = 127 by integer division. An out-of-range value is only
        // logged; the index is still returned and sent.
        if (index > Byte.MaxValue/2 || index < 0) {
            RALRENORLog.Error("Index for status effect cache greater then 127 or less then 0, not possible for effect "+effect.EffectName);
        }
        
        return index;
    }

    /// <summary>
    /// This function iterates over all the cards in all the game decks, gets any entities with status effects, and indexes them for cross network usage
    /// </summary>
    private void _setupStatusEffects() {
        // Effects are keyed by EffectName and stored through the indexer, so a name seen twice
        // keeps the last object registered and never throws.
        m_statusEffects = new SortedList<string, StatusEffect> ();
        
        CommonData gameData = GameplayDataManager.Instance.Data;
        
        for (int i = 0; i < gameData.AllCards.Count; i++) {
            // Only the first entity prefab of each card is inspected.
            OptNet.NetEntity cardEntity = gameData.AllCards[i].Data.EntityPrefabs[0];

            if (cardEntity is Spell spellObj) {
                if (spellObj is StatusEffectAreaSpell effectAreaSpell) {
                    
              
                    StatusEffect friendlyStatus = effectAreaSpell.FriendlyStatusEffects.Status;
                    if (friendlyStatus) {
                        // The client duration comes from the owning spell's stats and is set on
                        // the effect object itself; if several cards reference the same effect
                        // object, the last one processed sets its duration.
                        friendlyStatus.SetClientDuration(spellObj.SpellBattleStats.Duration);
                        m_statusEffects[friendlyStatus.EffectName] = friendlyStatus;
                    }

                    StatusEffect enemyStatus = effectAreaSpell.OpponentStatusEffects.Status;
                    if (enemyStatus) {
                        enemyStatus.SetClientDuration(spellObj.SpellBattleStats.Duration);
                        m_statusEffects[enemyStatus.EffectName] = enemyStatus;
                    }
                }
                else if (spellObj is StatusEffectSpell statusEffectSpell) {
                 
                    StatusEffect friendlyStatus = statusEffectSpell.FriendlyStatus;
                    if (friendlyStatus) {
                        friendlyStatus.SetClientDuration(spellObj.SpellBattleStats.Duration);
                        m_statusEffects[friendlyStatus.EffectName] = friendlyStatus;
                    }
                    
                    StatusEffect enemyStatus = statusEffectSpell.EnemyStatus;
                    if (enemyStatus) {
                        enemyStatus.SetClientDuration(spellObj.SpellBattleStats.Duration);
                        m_statusEffects[enemyStatus.EffectName] = enemyStatus;
                    }
                }
            }
            else if (cardEntity is Unit unitObj) {

                // sometimes its the projectile that gets the status effect
                if (unitObj is ProjectileUnit projectileUnit) {

                    // Projectile effects are stored without a SetClientDuration call.
                    if (projectileUnit.ProjectileStatusEffectArea != null) {
                        m_statusEffects[projectileUnit.ProjectileStatusEffectArea.Status.EffectName] =
                            projectileUnit.ProjectileStatusEffectArea.Status;
                    }

                    if (projectileUnit.AttackStatusEffect != null) {
                        m_statusEffects[projectileUnit.AttackStatusEffect.EffectName] = projectileUnit.AttackStatusEffect;
                    }
                }
                else if (unitObj != null && unitObj.AttackStatusEffect) {
                    m_statusEffects[unitObj.AttackStatusEffect.EffectName] = unitObj.AttackStatusEffect;
                }

                // This runs for every unit, projectile units included, after the attack effect
                // checks above.
                var statusEffectArea = unitObj.GetComponent<StatusEffectArea>();
                if (statusEffectArea != null) {
                    m_statusEffects[statusEffectArea.Status.EffectName] = statusEffectArea.Status;
                }
            }
            else if (cardEntity is StatusEffectTrap trapObj) {
                
                if (trapObj.StatusEffectToApply) {
                    // Traps and towers take their duration from
                    // CurrentBattleStats.StatusEffectDuration rather than from spell stats.
                    trapObj.StatusEffectToApply.SetClientDuration(trapObj.CurrentBattleStats.StatusEffectDuration);
                    m_statusEffects[trapObj.StatusEffectToApply.EffectName] = trapObj.StatusEffectToApply;
                }

            }
            else if (cardEntity is StatusEffectTower towerObj) {
                if (towerObj != null && towerObj.StatusEffectToUse) {
                    towerObj.StatusEffectToUse.SetClientDuration(towerObj.CurrentBattleStats.StatusEffectDuration);
                    m_statusEffects[towerObj.StatusEffectToUse.EffectName] = towerObj.StatusEffectToUse;
                }
            }
        }
        
        // Special-zone effects from every faction's map are added after the card effects.
        // Registration order does not affect ids, because the list is sorted by name.
        var factionInfoList = GameplayDataManager.Instance.Data.FactionInfoList;
        foreach (KeyValuePair<Faction, FactionInfoList.FactionInfo> faction in factionInfoList.FactionInfos) {
            SceneData factionInfo = faction.Value.SceneData;
            if (factionInfo) {
                var mapConfig = factionInfo.MapConfig;
                if (mapConfig && mapConfig.SpecialZoneStatusEffect) {
                    m_statusEffects[mapConfig.SpecialZoneStatusEffect.EffectName] = mapConfig.SpecialZoneStatusEffect;
                }
            }
        }
    }
}
}
