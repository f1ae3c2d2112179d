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
}
