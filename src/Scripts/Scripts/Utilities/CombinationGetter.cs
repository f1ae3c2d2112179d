/*
 * Despite the name, produces every ordering (permutation) of the input by backtracking over
 * positions. Results live in static shared lists: every call clears them and resets the pool, so
 * lists returned earlier are reused and overwritten. Callers must copy a result before calling
 * again. The position flags array holds 100 entries, which limits input length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.AI;

namespace RALRENOR.Util
{
    class CombinationGetter
    {
        // current limit for valid player choices
        private const int MAX_LISTS = 720;
        private static StaticPool<List<int>> s_listPool = new StaticPool<List<int>>(() => new List<int>(9), MAX_LISTS);

        private static List<int> s_combination = new List<int>(100);
        private static List<List<int>> s_combinations = new List<List<int>>(MAX_LISTS);
        /// <summary>
        /// Flags are per position, not per value, so duplicate values give repeated orderings;
        /// [1,1] yields [1,1] twice.
        /// </summary>
        private static bool[] s_used = new bool[100];

        public static void Init()
        {
        }

        /// <summary>
        /// For [1,2,3] returns six lists in the order 123, 132, 213, 231, 312, 321.
        /// </summary>
        public List<List<int>> GetCombinations(int[] arr)
        {
            s_combinations.Clear();
            Array.Clear(s_used, 0, s_used.Length);
            s_listPool.Reset();

            s_combination.Clear();
            _getCombinations(arr, 0, s_combination);

            return s_combinations;
        }

        void _getCombinations(int[] arr, int colindex, IList<int> combination)
        {
            if (colindex >= arr.Length)
            {
                var list = s_listPool.GetObject();
                list.Clear();
                // Pooled lists start with capacity 9 and this path never grows them, so an input
                // longer than the list's capacity throws instead.
                if (list.Capacity < combination.Count)
                {
                    throw new Exception("list has:" + list.Capacity + ", incoming has:" + combination.Count);
                }
                list.AddRange(combination);
                s_combinations.Add(list);
            }
            else
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    if (s_used[i] == false)
                    {
                        s_used[i] = true;

                        combination.Add(arr[i]);

                        _getCombinations(arr, colindex + 1, combination);
                        // Undoes the choice so that the next loop iteration can try a different
                        // item at this position.
                        combination.RemoveAt(combination.Count - 1);

                        s_used[i] = false;
                    }
                }
            }
        }

        // new method with lists
        // NOTE: for now, duplicates allowed
        public List<List<int>> GetCombinations(List<int> arr)
        {
            // Same algorithm for a List input, without the capacity check, so AddRange may grow
            // the pooled list.
            s_combinations.Clear();
            Array.Clear(s_used, 0, s_used.Length);
            s_listPool.Reset();

            s_combination.Clear();
            _getCombinations(arr, 0, s_combination);

            return s_combinations;
        }
        void _getCombinations(List<int> arr, int colindex, IList<int> combination)
        {
            if (colindex >= arr.Count)
            {
                var list = s_listPool.GetObject();
                list.Clear();
                list.AddRange(combination);
                s_combinations.Add(list);
            }
            else
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    if (s_used[i] == false)
                    {
                        s_used[i] = true;

                        combination.Add(arr[i]);

                        _getCombinations(arr, colindex + 1, combination);
                        combination.RemoveAt(combination.Count - 1);

                        s_used[i] = false;
                    }
                }
            }
        }
    }
}
