/*
 * Client-side cached level and progress of one unit type for one god.
 */
using System;

namespace RALRENOR
{
    public class UnitLevelAndProgress
    {
        public int Level;
        public float Progress;
        public God God;
        public EntityType Type;
    }
}
