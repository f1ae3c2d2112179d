/*
 * Tracks the status effects on one entity and decides which of their modifiers are in force.
 * Effects are matched by EffectName, so adding one that is already active only restarts its timer.
 * On the master client, each modifier goes into a sorted list for its type that keeps the largest
 * Amount first. Only that head is added to the entity, and when it leaves, the next one is added
 * in its place. Update counts the effects down, removes finished ones, and on the master client
 * ticks each type's head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR;
using RALRENOR.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The term Status Effect encapsulates visuals, a duration and any attribute modifier that's applied on an entity of type Unit or Tower. <para/>
/// </summary>
public class StatusEffectManager
{
    private Entity m_ownerEntity;
    /// <summary>
    /// For each modifier type, every competing modifier from the active effects, sorted so
    /// Values[0] is the strongest and the only one applied to the entity. Created lazily, and
    /// filled only on the master client.
    /// </summary>
    private Dictionary<AttributeModifier.ModifierType, SortedList<AttributeModifier, AttributeModifier>> m_possibleModifiers;
    private Dictionary<AttributeModifier.ModifierType, AttributeModifier> m_activeDebuffs;

    /// <summary>
    /// Keep track of the currently active status Effects in a list
    /// </summary>
    public List<StatusEffect> ActiveStatusEffects { get; private set; }

    public StatusEffectManager(Entity ownerEntity)
    {
        ActiveStatusEffects = new List<StatusEffect>();
        m_ownerEntity = ownerEntity;
    }

    /// <summary>
    /// Update the status effects of all active status effects.<para/>
    /// Delete them, if their timers expired.<para/>
    /// Finally aggregate all attribute modifiers of our active status effects and apply them.
    /// </summary>
    /// <param name="deltaTime"></param>
    public void Update(float deltaTime)
    {
        // Walks backwards because RemoveStatusEffect takes entries out of the list during the
        // loop.
        for (int i = ActiveStatusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect effect = ActiveStatusEffects[i];
            
            effect.UpdateEffect(deltaTime, m_ownerEntity);
            if (effect.IsDone())
            {
                RemoveStatusEffect(effect);
            }
        }

        // The modifier groups are filled only on the master client, so only it deals ticking
        // damage.
        if (PhotonNetwork.isMasterClient)
        {
            ApplyActiveModifiers(deltaTime);
        }
    }

    /// <summary>
    /// Only each type's head is ticked. Of two damage-over-time modifiers, only the one with the
    /// larger Amount deals damage.
    /// </summary>
    public void ApplyActiveModifiers(float deltaTime)
    {
        if (m_possibleModifiers != null && m_possibleModifiers.Count > 0)
        {
            List<AttributeModifier.ModifierType> keys = m_possibleModifiers.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                AttributeModifier.ModifierType key = keys[i];
                SortedList<AttributeModifier, AttributeModifier> group = m_possibleModifiers[key];
                if (group.Count > 0)
                {
                    group.Values[0].ApplyToEntity(m_ownerEntity, deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Add a status effect and incorporate all their attribute modifiers.
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="originType"></param>
    /// <returns></returns>
    public void AddStatusEffect(StatusEffect effect, EntityType originType)
    {
        // Towers use TowerAttributeModifiers and units use AttributeModifiers. An effect with no
        // modifiers for the owner's kind is ignored entirely, including its visual.
        bool ownerIsTower = m_ownerEntity.IsA(EntityType.Tower);
        bool ownerIsUnit = m_ownerEntity.IsA(EntityType.Unit);
        //StatusEffect doesn't apply to either
        if ((ownerIsTower && effect.TowerAttributeModifiers.Count == 0) || (ownerIsUnit && effect.AttributeModifiers.Count == 0))
        {
            return;
        }

        if (!ownerIsTower && !ownerIsUnit)
        {
            Debug.LogError("Adding status effect to an entity that is neither a tower or a unit!");
            return;
        }

        StatusEffect activeInstance = ActiveStatusEffects.Find(delegate (StatusEffect foundEffect)
        {
            return (foundEffect.EffectName == effect.EffectName);
        });
        // Already active by name: the timer is reset and clients are updated, but no second copy
        // is added and modifiers are not registered again.
        if (activeInstance != null)
        {
            activeInstance.Restart();
            if (PhotonNetwork.isMasterClient)
            {
                StatusEffectClientManager.Instance.UpdateStatusEffect(m_ownerEntity.NetId, activeInstance, true);
            }
        }
        else
        {
            // Each entity gets its own clone, so the modifiers stamped and registered below belong
            // to the clone rather than to the template.
            StatusEffect effectInstance = UnityEngine.Object.Instantiate(effect);
            effectInstance.SetOriginType(originType);
            effectInstance.transform.parent = m_ownerEntity.transform;
            ActiveStatusEffects.Add(effectInstance);
            effectInstance.Begin(m_ownerEntity);

            //Achievement
            _setupStasisAchievement(effectInstance);

            if (PhotonNetwork.isMasterClient)
            {
                StatusEffectClientManager.Instance.UpdateStatusEffect(m_ownerEntity.NetId, effect, true);

                List<AttributeModifier> attributeModifiers = (ownerIsTower) ? effectInstance.TowerAttributeModifiers : effectInstance.AttributeModifiers;

                for (int i = 0; i < attributeModifiers.Count; i++)
                {
                    AttributeModifier newModifier = attributeModifiers[i];
                    SortedList<AttributeModifier, AttributeModifier> modifierGroup = null;
                    _ensurePossibleModifiersExists();

                    if (!m_possibleModifiers.ContainsKey(newModifier.TypeOfModifier))
                    {
                        modifierGroup = new SortedList<AttributeModifier, AttributeModifier>();
                        m_possibleModifiers[newModifier.TypeOfModifier] = modifierGroup;
                    }
                    else
                    {
                        modifierGroup = m_possibleModifiers[newModifier.TypeOfModifier];
                    }

                    // Remember the current head so a change of head can be detected after the add.
                    AttributeModifier headModifier = (modifierGroup.Count > 0) ? modifierGroup.Values[0] : null;

                    // SortedList.Add throws when CompareTo returns 0 for an existing key, so a
                    // same-object or same-fields duplicate must be caught before the add.
                    bool listContains = _listContainsModifier(modifierGroup, newModifier);

                    if (listContains)
                    {
                        RALRENORLog.Error("Something has gone wonky and there is already " + newModifier + " in this list, adding it again would cause an error, came from " + newModifier.StatusEffectName + " status effect");
                    }

                    // A duplicate ends the whole method, so modifiers later in this effect's list
                    // are not registered.
                    if (listContains)
                    {
                        return;
                    }

                    //We only want one unique debuff of each type, the one with the highest affect
                    modifierGroup.Add(newModifier, newModifier);

                    // The head changes only when the new modifier sorts first: a larger Amount, or
                    // an equal Amount that wins on hash. For example, with head Slow 0.3, a new
                    // Slow 0.5 removes 0.3 and adds 0.5. A new Slow 0.2 changes nothing on the
                    // entity.
                    if (modifierGroup.Values[0] != headModifier)
                    {
                        if (headModifier != null)
                        {
                            headModifier.RemoveFromEntity(m_ownerEntity);
                        }
                        newModifier.AddToEntity(m_ownerEntity);
                    }
                }
            }

        }

    }

    private void _ensurePossibleModifiersExists()
    {
        if (m_possibleModifiers == null)
        {
            m_possibleModifiers = new Dictionary<AttributeModifier.ModifierType, SortedList<AttributeModifier, AttributeModifier>>();
        }
    }

    /// <summary>
    /// Return whether the Entity has the status effect type in the params
    /// </summary>
    /// <param name="effect"></param>
    /// <returns></returns>
    public bool HasStatusEffect(StatusEffect effect)
    {
        for (int i = 0; i < ActiveStatusEffects.Count; i++)
        {
            if (ActiveStatusEffects[i].EffectName == effect.EffectName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Remove a Status Effect (find it by name) from the the current entity/
    /// </summary>
    /// <param name="effect"></param>
    /// <returns></returns>
    public bool RemoveStatusEffect(StatusEffect effect)
    {
        // Matched by name, so passing the template finds the active clone.
        StatusEffect activeInstance = ActiveStatusEffects.Find(delegate (StatusEffect foundEffect)
        {
            return (foundEffect.EffectName == effect.EffectName);
        });
        if (!activeInstance)
        {
            RALRENORLog.Error("#Status Effect# Tried to remove a status effect that wasn't currently in the list: " + effect.EffectName);
            return false;
        }

        // Each modifier is taken out of its group before the effect is destroyed. If it was the
        // head, it is undone and the next head is added, so the entity keeps the strongest
        // remaining modifier of that type.
        if (PhotonNetwork.isMasterClient)
        {
            List<AttributeModifier> attributeModifiers = (m_ownerEntity.IsA(EntityType.Tower)) ? activeInstance.TowerAttributeModifiers : activeInstance.AttributeModifiers;

            for (int i = 0; i < attributeModifiers.Count; i++)
            {
                AttributeModifier modifierToRemove = attributeModifiers[i];
                _ensurePossibleModifiersExists();

                // Relies on the group having been created by AddStatusEffect, because the
                // dictionary indexer throws for a type never added.
                SortedList<AttributeModifier, AttributeModifier> modifierGroup = m_possibleModifiers[modifierToRemove.TypeOfModifier];

                if (_listContainsModifier(modifierGroup, modifierToRemove))
                {
                    bool removedHead = modifierGroup.Values[0] == modifierToRemove;
                    if (removedHead)
                    {
                        modifierToRemove.RemoveFromEntity(m_ownerEntity);
                    }

                    modifierGroup.Remove(modifierToRemove);

                    if (removedHead && modifierGroup.Count > 0)
                    {
                        modifierGroup.Values[0].AddToEntity(m_ownerEntity);
                    }
                }
            }
        }

        ActiveStatusEffects.Remove(activeInstance);
        activeInstance.End(m_ownerEntity);

        // Unity destroys the clone's GameObject at the end of the current frame.
        Object.Destroy(activeInstance.gameObject);

        return true;
    }

    public void ScaleUpEffect(StatusEffect effect, float scale)
    {
        StatusEffect activeInstance = ActiveStatusEffects.Find(delegate (StatusEffect foundEffect)
        {
            return (foundEffect.EffectName == effect.EffectName);
        });

        if (activeInstance != null)
        {
            activeInstance.SetVisualScale(scale);
        }
    }

    /// <summary>
    /// Applies the same head handoff as RemoveStatusEffect to every effect, from last to first.
    /// Each removal promotes the next head, so intermediate heads are briefly added and then
    /// removed again.
    /// </summary>
    public void RemoveAllStatusEffects()
    {
        for (int i = ActiveStatusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect statusEffect = ActiveStatusEffects[i];

            List<AttributeModifier> attributeModifiers = (m_ownerEntity.IsA(EntityType.Tower)) ? statusEffect.TowerAttributeModifiers : statusEffect.AttributeModifiers;

            if (PhotonNetwork.isMasterClient)
            {
                for (int j = 0; j < attributeModifiers.Count; j++)
                {
                    AttributeModifier modifierToRemove = attributeModifiers[j];
                    _ensurePossibleModifiersExists();

                    SortedList<AttributeModifier, AttributeModifier> modifierGroup = m_possibleModifiers[modifierToRemove.TypeOfModifier];

                    if (_listContainsModifier(modifierGroup, modifierToRemove))
                    {
                        bool removedHead = modifierGroup.Values[0] == modifierToRemove;
                        if (removedHead)
                        {
                            modifierToRemove.RemoveFromEntity(m_ownerEntity);
                        }

                        modifierGroup.Remove(modifierToRemove);

                        if (removedHead && modifierGroup.Count > 0)
                        {
                            modifierGroup.Values[0].AddToEntity(m_ownerEntity);
                        }
                    }
                }
            }

            ActiveStatusEffects.Remove(statusEffect);
            statusEffect.End(m_ownerEntity);

            Object.Destroy(statusEffect.gameObject);
        }


    }

    //Achievements
    private void _setupStasisAchievement(StatusEffect effectInstance)
    {
        // Counts only when the local player is not spectating and the target belongs to another
        // god. StasisCast fires once per Freeze modifier in the unit list.
        if (RALRENOR.Player.LocalPlayer.IsSpectating || m_ownerEntity.OwnerGod == RALRENOR.Player.LocalPlayer.God)
        {
            return;
        }

        for (int i = 0; i < effectInstance.AttributeModifiers.Count; i++)
        {
            if (effectInstance.AttributeModifiers[i].TypeOfModifier == AttributeModifier.ModifierType.Freeze)
            {
                //Local Player Casting this on someone
                RALRENOR.Achievement.AchievementManager.Instance.StasisCast();
            }
        }
    }

    /// <summary>
    /// Returns whether the List contains a unique instance of the modifier or another that is equal to it
    /// </summary>
    /// <param name="list"></param>
    /// <param name="modifier"></param>
    /// <returns></returns>
    private bool _listContainsModifier(SortedList<AttributeModifier, AttributeModifier> list, AttributeModifier modifier)
    {
        // Relies on the descending order: once an entry's Amount drops below the modifier's, no
        // later entry can match. The match uses CompareTo, so the same object or identical fields
        // both count as contained.
        for (int i = 0; i < list.Values.Count; i++)
        {
            AttributeModifier attributeModifier = list.Values[i];
            if (attributeModifier.Amount < modifier.Amount)
            {
                return false;
            }

            if (attributeModifier.CompareTo(modifier) == 0)
            {
                return true;
            }
        }

        return false;
    }
}
