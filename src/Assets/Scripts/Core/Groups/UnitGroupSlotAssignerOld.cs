/*
 * Performs the same slot assignment as the static-buffer assigner, using LINQ and fresh arrays on
 * every call. Slot indices and non-commander units are sorted by side of the commander and each
 * split into two halves. Each unit of a half then receives the slot from the combination with the
 * lowest summed squared distance. Reset must run before AssignSlots, since the sort key reads the
 * commander it stores.
 */
using System.Collections.Generic;
using System.Linq;
using RALRENOR.AI;
using RALRENOR.Util;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR
{
    class UnitGroupSlotAssignerOld
    {

        private static Unit s_commander = null;
        private List<Unit> m_units;
        private UnitGroup m_unitGroup;

        public void Reset(UnitGroup unitGroup)
        {
            s_commander = unitGroup.GetCommander();
            m_units = unitGroup.Units;
            m_unitGroup = unitGroup;
        }

        public void AssignSlots()
        {
            List<Vector3> positions = m_unitGroup.GetAllSlotPositions();

            int[] choices = new int[positions.Count];
            for (int i = 0; i < choices.Length; i++)
                choices[i] = i;
            // Ascending by side value, so slots on the commander's right come first.
            choices = choices.OrderBy(i => _sideOfCommander(positions[i])).ToArray();

            Unit[] units = m_units.Where(u => !u.IsCommander()).OrderBy(u => _sideOfCommander(u.Position)).ToArray();

            // The first array takes floor(n/2) items and the second the rest; 5 items split into 2
            // and 3.
            List<int[]> allChoices = _split<int>(choices);
            List<Unit[]> allUnits = _split<Unit>(units);

            for (int group = 0; group < allChoices.Count; group++)
            {
                int[] subChoices = allChoices[group];
                Unit[] subUnits = allUnits[group];

                CombinationGetter combinator = new CombinationGetter();

                List<List<int>> combinations = combinator.GetCombinations(subChoices);
                // The key for each combination is the total squared distance from each unit in the
                // half to the slot at its index.
                List<int> bestCombo = combinations.GetMinRef(c =>
                {
                    float totalDistance = 0;
                    for (int uid = 0; uid < subUnits.Length; uid++)
                    {
                        int slot = c[uid];

                        totalDistance += MathUtil.DistanceSq(positions[slot], subUnits[uid].Position);
                    }

                    return totalDistance;
                });

                for (int unitIndex = 0; unitIndex < subUnits.Length; unitIndex++)
                {
                    Unit unit = subUnits[unitIndex];
                    // Pathfinding is turned off only for units active in the group.
                    unit.DesiredPosition = bestCombo[unitIndex];
                    if (unit.ActiveInGroup)
                        unit.PathDisable();
                }
            }

        }

        private List<T[]> _split<T>(T[] array)
        {
            T[] start = array.Take(array.Length / 2).ToArray();
            T[] end = array.Skip(array.Length / 2).ToArray();

            return new List<T[]> { start, end };
        }

        /// <summary>
        /// With forward +z, a point at x=2 gives -2 and one at x=-2 gives +2.
        /// </summary>
        private static float _sideOfCommander(Vector3 pos)
        {
            return Vector3.Cross(pos - s_commander.Position, s_commander.GetForwardDirection()).y;
        }
    }
}
