/*
 * Holds one named status effect: a duration, an optional visual, and two lists of attribute
 * modifiers, one for units and one for towers. StatusEffectManager clones it from a template and
 * calls SetOriginType and then Begin. It then calls UpdateEffect each frame until IsDone, and
 * calls End before destroying it. The friendly and enemy stat setters copy numbers from a
 * StatusEffectStats into each modifier's Amount by type. They differ in which types they fill.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The term Status Effect specifies everything around a visual part, duration and attribute modifiers<para/>
/// The difference is more apparent on spells (e.g., a Status Effect storm would have x spells assigned that hold each a Vanity and a Spell component)
/// </summary>
public class StatusEffect : MonoBehaviour
{
    /// <summary>
    /// Numbers copied into modifiers by type. Duration goes into Time instead.
    /// </summary>
    public struct StatusEffectStats
    {
        public float Duration;
        public float Armor;
        public float Slow;
        public float DamageOverTime;
        public float UnitDamage;
        public float AttackSpeedSlow;
        public float ManaToRestore;
        public float AttackSpeedIncrease;
        public float DamageIncrease;
        public float MoveSpeedIncrease;
    };

    public string EffectName;
    
    [Tooltip("Effects that have indefinite time are ones that don't count down, only get removed when explicitly removed")]
    public bool Indefinite;
    
    [HideIf("Indefinite", true)]
    public float Time;
    
    public StatusEffectVisual Visual;
    public List<AttributeModifier> AttributeModifiers;
    public List<AttributeModifier> TowerAttributeModifiers;

    private float m_currentTime;
    private RALRENOR.EntityType m_originType; //For knowing who to cause callbacks to

    /// <summary>
    /// Must run before modifiers are hashed or registered. It stamps every modifier in both lists
    /// with the creator's type and this effect's name, which feed the modifier hash code and key
    /// the shared blossom callbacks.
    /// </summary>
    public void SetOriginType(RALRENOR.EntityType type)
    {
        m_originType = type;

        for (int i = 0; i < AttributeModifiers.Count; i++)
        {
            AttributeModifiers[i].EntityType = type;
            AttributeModifiers[i].StatusEffectName = EffectName;
        }

        for (int i = 0; i < TowerAttributeModifiers.Count; i++)
        {
            TowerAttributeModifiers[i].EntityType = type;
            TowerAttributeModifiers[i].StatusEffectName = EffectName;
        }
    }

    /// <summary>
    /// Counts down even for indefinite effects. IsDone simply ignores the value for them.
    /// </summary>
    public void UpdateEffect(float p_deltaTime, RALRENOR.Entities.Entity entity)
    {
        m_currentTime -= p_deltaTime;

        if (Visual)
        {
            Visual.UpdateVisual(p_deltaTime, entity);
        }
    }

    /// <summary>
    /// Only sets Time. The running countdown picks it up on the next Begin or Restart.
    /// </summary>
    public void SetClientDuration(float time)
    {
        Time = time;
    }

    public void SetFriendlyStatusStats(StatusEffectStats stats)
    {
        Time = stats.Duration;

        var attributeModifiers = AttributeModifiers;
        SetFriendlyStatusStats(stats, attributeModifiers);

        attributeModifiers = TowerAttributeModifiers;
        SetFriendlyStatusStats(stats, attributeModifiers);
    }

    /// <summary>
    /// The friendly side sets DamageReduction from Armor and leaves DamageOverTime, Slow and
    /// AttackSpeedReduction alone. Types not listed here keep their current Amount.
    /// </summary>
    public static void SetFriendlyStatusStats(StatusEffectStats stats, List<AttributeModifier> attributeModifiers)
    {
        for (int i = 0; i < attributeModifiers.Count; i++)
        {
            switch (attributeModifiers[i].TypeOfModifier)
            {
                case AttributeModifier.ModifierType.DamageReduction:
                    attributeModifiers[i].Amount = stats.Armor;
                    break;
                case AttributeModifier.ModifierType.BlossomFriendly:
                case AttributeModifier.ModifierType.BlossomEnemy:
                    attributeModifiers[i].Amount = stats.UnitDamage;
                    break;
                case AttributeModifier.ModifierType.ManaCatalyst:
                    attributeModifiers[i].Amount = stats.ManaToRestore;
                    break;
                case AttributeModifier.ModifierType.AttackSpeedIncrease:
                    attributeModifiers[i].Amount = stats.AttackSpeedIncrease;
                    break;
                case AttributeModifier.ModifierType.MoveSpeedIncrease:
                    attributeModifiers[i].Amount = stats.MoveSpeedIncrease;
                    break;
                case AttributeModifier.ModifierType.DamageIncrease:
                    attributeModifiers[i].Amount = stats.DamageIncrease;
                    break;
                default:
                    break;
            }
        }
    }

    public void SetVisualScale(float scale)
    {
        if (Visual)
        {
            Visual.SetVisualScale(scale);
        }
    }

    public void SetEnemyStatusStats(StatusEffectStats stats)
    {
        Time = stats.Duration;

        SetEnemyStatusStats(stats, AttributeModifiers);
        SetEnemyStatusStats(stats, TowerAttributeModifiers);
    }

    /// <summary>
    /// The enemy side fills DamageOverTime, Slow and AttackSpeedReduction but not DamageReduction.
    /// The remaining types match the friendly mapping.
    /// </summary>
    public static void SetEnemyStatusStats(StatusEffectStats stats, List<AttributeModifier> attributeModifiers)
    {
        for (int i = 0; i < attributeModifiers.Count; i++)
        {
            switch (attributeModifiers[i].TypeOfModifier)
            {
                case AttributeModifier.ModifierType.DamageOverTime:
                    attributeModifiers[i].Amount = stats.DamageOverTime;
                    break;
                case AttributeModifier.ModifierType.Slow:
                    attributeModifiers[i].Amount = stats.Slow;
                    break;
                case AttributeModifier.ModifierType.BlossomFriendly:
                case AttributeModifier.ModifierType.BlossomEnemy:
                    attributeModifiers[i].Amount = stats.UnitDamage;
                    break;
                case AttributeModifier.ModifierType.AttackSpeedReduction:
                    attributeModifiers[i].Amount = stats.AttackSpeedSlow;
                    break;
                case AttributeModifier.ModifierType.ManaCatalyst:
                    attributeModifiers[i].Amount = stats.ManaToRestore;
                    break;
                case AttributeModifier.ModifierType.AttackSpeedIncrease:
                    attributeModifiers[i].Amount = stats.AttackSpeedIncrease;
                    break;
                case AttributeModifier.ModifierType.MoveSpeedIncrease:
                    attributeModifiers[i].Amount = stats.MoveSpeedIncrease;
                    break;
                case AttributeModifier.ModifierType.DamageIncrease:
                    attributeModifiers[i].Amount = stats.DamageIncrease;
                    break;
                default:
                    break;
            }
        }
    }

    public float GetRemainingTime()
    {
        return m_currentTime;
    }

    /// <summary>
    /// With Time 3 and 1-second updates, the countdown goes 2, 1, 0, so the effect is done after
    /// the third update. Indefinite effects are never done.
    /// </summary>
    public bool IsDone()
    {
        return (!Indefinite && m_currentTime <= 0);
    }

    /// <summary>
    /// Indefinite effects keep their countdown. Others go back to the full Time.
    /// </summary>
    public void Restart()
    {
        if (!Indefinite)
        {
            m_currentTime = Time;
        }
    }

    public void Begin(RALRENOR.Entities.Entity entity)
    {
        m_currentTime = Time;
        if (Visual)
        {
            Visual.BeginVisual(entity, this);
        }
    }

    public void End(RALRENOR.Entities.Entity entity)
    {
        if (Visual)
        {
            Visual.EndVisual(entity);
        }
    }

    /// <summary>
    /// Reads only the unit list. Returns the first matching modifier's Amount, or 0 when no
    /// modifier of that type exists.
    /// </summary>
    public float GetModifierValue(AttributeModifier.ModifierType type)
    {
        for (int i = 0; i < AttributeModifiers.Count; i++)
        {
            if (AttributeModifiers[i].TypeOfModifier == type)
            {
                return AttributeModifiers[i].Amount;
            }
        }

        return 0;
    }

}
