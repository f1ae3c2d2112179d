// Stand-in for Kryz.CharacterStats: only its namespace, which a game file imports; the enum keeps it.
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
