// Stand-in for Kryz.CharacterStats: a stat with a base value and modifiers. The value is the base plus the
// flat modifiers, times (1 + the sum of each run of additive percentages), times (1 + each multiplicative
// percentage), applied in the modifiers' order and rounded to 4 decimals; it is recomputed when changed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kryz.CharacterStats
{
    public enum StatModType
    {
        Flat = 100,
        PercentAdd = 200,
        PercentMult = 300,
    }

    public class StatModifier
    {
        public readonly float Value;
        public readonly StatModType Type;
        public readonly int Order;
        public readonly object Source;

        public StatModifier(float value, StatModType type, int order, object source)
        {
            Value = value;
            Type = type;
            Order = order;
            Source = source;
        }

        public StatModifier(float value, StatModType type) : this(value, type, (int)type, null)
        {
        }

        public StatModifier(float value, StatModType type, int order) : this(value, type, order, null)
        {
        }

        public StatModifier(float value, StatModType type, object source) : this(value, type, (int)type, source)
        {
        }
    }

    [Serializable]
    public class CharacterStat
    {
        public float BaseValue;

        protected bool isDirty = true;
        protected float lastBaseValue;
        protected float _value;

        protected readonly List<StatModifier> statModifiers;
        public readonly ReadOnlyCollection<StatModifier> StatModifiers;

        public CharacterStat()
        {
            statModifiers = new List<StatModifier>();
            StatModifiers = statModifiers.AsReadOnly();
        }

        public CharacterStat(float baseValue) : this()
        {
            BaseValue = baseValue;
        }

        public virtual float Value
        {
            get
            {
                if (isDirty || lastBaseValue != BaseValue)
                {
                    lastBaseValue = BaseValue;
                    _value = CalculateFinalValue();
                    isDirty = false;
                }
                return _value;
            }
        }

        public virtual void AddModifier(StatModifier mod)
        {
            isDirty = true;
            statModifiers.Add(mod);
        }

        public virtual bool RemoveModifier(StatModifier mod)
        {
            if (statModifiers.Remove(mod))
            {
                isDirty = true;
                return true;
            }
            return false;
        }

        public virtual bool RemoveAllModifiersFromSource(object source)
        {
            int removed = statModifiers.RemoveAll(mod => mod.Source == source);
            if (removed > 0)
            {
                isDirty = true;
                return true;
            }
            return false;
        }

        protected virtual int CompareModifierOrder(StatModifier a, StatModifier b)
        {
            return a.Order.CompareTo(b.Order);
        }

        protected virtual float CalculateFinalValue()
        {
            // A stable sort by order: modifiers of the same order keep the order they were added in.
            List<StatModifier> ordered = new List<StatModifier>(statModifiers);
            for (int i = 1; i < ordered.Count; i++)
            {
                StatModifier current = ordered[i];
                int j = i - 1;
                while (j >= 0 && CompareModifierOrder(ordered[j], current) > 0)
                {
                    ordered[j + 1] = ordered[j];
                    j--;
                }
                ordered[j + 1] = current;
            }

            float finalValue = BaseValue;
            float sumPercentAdd = 0f;
            for (int i = 0; i < ordered.Count; i++)
            {
                StatModifier mod = ordered[i];
                if (mod.Type == StatModType.Flat)
                {
                    finalValue += mod.Value;
                }
                else if (mod.Type == StatModType.PercentAdd)
                {
                    sumPercentAdd += mod.Value;
                    if (i + 1 >= ordered.Count || ordered[i + 1].Type != StatModType.PercentAdd)
                    {
                        finalValue *= 1f + sumPercentAdd;
                        sumPercentAdd = 0f;
                    }
                }
                else if (mod.Type == StatModType.PercentMult)
                {
                    finalValue *= 1f + mod.Value;
                }
            }
            return (float)Math.Round(finalValue, 4);
        }
    }
}
