/*
 * Equates action lists of equal length whose actions are pairwise equal in order.
 */
using System.Collections.Generic;

namespace RALRENOR.AI.Sim
{
    class SimActionEqualityComparer<T> : IEqualityComparer<T> where T : List<SimAction>
    {
        public bool Equals(T actions1, T actions2)
        {
            if (actions1.Count == actions2.Count)
            {
                for (int i = 0; i < actions1.Count; i++)
                {
                    if (!actions1[i].Equals(actions2[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public int GetHashCode(T obj)
        {
            // Hashing only the count keeps equal lists hashing alike, but all lists of the same
            // length collide.
            return obj.Count;
        }
    }
}
