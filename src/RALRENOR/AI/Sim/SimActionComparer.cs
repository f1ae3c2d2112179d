/*
 * Orders lists of actions by length, shorter first, then by the first pair of actions that differ
 * under SimAction.CompareTo.
 */
using System;
using System.Collections.Generic;

namespace RALRENOR.AI.Sim
{
    public class SimActionComparer<T> : IComparer<T> where T : List<SimAction>
    {
        public int Compare(T x, T y)
        {
            // shorter lists come first
            int cmp = x.Count.CompareTo(y.Count);
            if (cmp != 0)
            {
                return cmp;
            }

            // The counts match here, so y can be indexed with x's indexes.
            for (int i = 0; i < x.Count; i++)
            {
                var action1 = x[i];
                var action2 = y[i];

                cmp = action1.CompareTo(action2);
                if (cmp != 0)
                {
                    return cmp;
                }
            }

            return 0; // they are the same
        }
    }
}
