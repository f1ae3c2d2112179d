/*
 * Holds per-session achievement state in memory: three event flags, a stasis kill streak and a
 * cache of stat values. AchievementManager sets the flags and streak, and the evaluator built with
 * the same object reads them. InvalidateCaches empties the cache, zeroes its expiry and clears the
 * flags, but leaves StasisKills unchanged.
 */
using System.Collections.Generic;

namespace RALRENOR.Achievement
{
    // Data to track while the game is running as an intermediate to achievements.
    // Anything that might not need to endure the current game session belongs here.
    class TransientData
    {
        public StatCache_t StatCache;
        public bool DidDestroyTowerByFireball;
        public bool DidDestroyTowerByArchers;
        public bool DidUndyingHorde;
        public int StasisKills;

        public TransientData()
        {
            StatCache = new StatCache_t();
            DidDestroyTowerByArchers = DidDestroyTowerByFireball = false;
            DidUndyingHorde = false;
        }

        public void InvalidateCaches()
        {
            StatCache.ExpirationTime = 0f;

            StatCache.Clear();

            DidDestroyTowerByArchers = DidDestroyTowerByFireball = false;
            DidUndyingHorde = false;
        }

        public class StatCache_t
        {
            public float ExpirationTime;

            /// <summary>
            /// Reading a key that was never set returns 0, not an error; setting a key adds it or
            /// overwrites it.
            /// </summary>
            public int this[EStatId key]
            {
                get
                {
                    int ret;
                    if (_value_t.TryGetValue(key, out ret) == false)
                        ret = 0;
                    return ret;
                }

                set { _value_t[key] = value; }
            }

            public StatCache_t()
            {
                ExpirationTime = 0f;
                // Starts empty, with no expiry time set.
                _value_t = new SortedList<EStatId, int>();
            }

            public void Clear()
            {
                _value_t.Clear();
            }

            private SortedList<EStatId, int> _value_t;
        }
    }
}
