/*
 * Maps a difficulty value to AI settings from an inspector-edited table of DifficultyInfo entries.
 * A value equal to an entry's Difficulty returns that entry. A value between two entries gets a
 * new DifficultyInfo blended from its neighbours, and that result is cached by the float value. A
 * value below or above the table's range returns the nearest end entry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RALRENOR.AI
{
    [CreateAssetMenu(menuName = "RALRENOR/AI/DifficultyList")]
    public class DifficultyList : Sirenix.OdinInspector.SerializedScriptableObject
    {
        /// <summary>
        /// Must be ordered by increasing difficulty
        /// </summary>
        [Sirenix.OdinInspector.DetailedInfoBox("click for info", "This is a list of difficulty objects\nI should document them")]
        [Sirenix.OdinInspector.ListDrawerSettings(ShowIndexLabels = true, ListElementLabelName = nameof(DifficultyInfo.ToString))]
        public DifficultyInfo[] Infos;

        public DifficultyInfo GetDifficultyInfo(float difficulty)
        {
            DifficultyInfo result;
            // Only blended results are cached, and exact matches are found by the loop below.
            if (m_difficultyInfos.TryGetValue(difficulty, out result))
            {
                return result;
            }

            foreach (var info in Infos)
            {
                if (info.Difficulty == difficulty)
                {
                    return info;
                }
            }
            DifficultyInfo high = null;
            int lowIndex = -1;
            // Finds the first entry above difficulty and takes the entry before it as the lower
            // bound, which relies on Infos being sorted ascending.
            for (var i = 0; i < Infos.Length; i++)
            {
                var curr = Infos[i];
                if (curr.Difficulty > difficulty)
                {
                    high = curr;
                    lowIndex = i - 1;
                    break;
                }
            }

            if (high == null)
            {
                return Infos[Infos.Length - 1];
            }
            if (lowIndex < 0)
            {
                return high;
            }
            var low = Infos[lowIndex];

            // t is difficulty's place between low and high, scaled to 0..1.
            var t = MathUtil.MapToRange(difficulty, low.Difficulty, high.Difficulty, 0, 1);
            // Disabled actions can't be blended, so they come from the nearer neighbour: at t of
            // 0.5 or more, that is high's list.
            var disabledActionInfo = t >= 0.5f ? high : low;

            // Example: with low MaxTimeBeforeSpawning 2, high 1 and t 0.75, Lerp gives 1.25.
            // Fields not set here, such as RubberBandBound, MagicMult and CardModifiers, keep
            // their declared defaults, and DisabledActions is shared with the chosen neighbour.
            result = new DifficultyInfo
            {
                Difficulty = difficulty,
                MaxTimeBeforeSpawning = Mathf.Lerp(low.MaxTimeBeforeSpawning, high.MaxTimeBeforeSpawning, t),
                MinTimeBeforeSpawning = Mathf.Lerp(low.MinTimeBeforeSpawning, high.MinTimeBeforeSpawning, t),
                WaitForActionRoundStart = Mathf.Lerp(low.WaitForActionRoundStart, high.WaitForActionRoundStart, t),
                MaxAiNoise = Mathf.Lerp(low.MaxAiNoise, high.MaxAiNoise, t),
                ActionClumpingFactor = Mathf.Lerp(low.ActionClumpingFactor, high.ActionClumpingFactor, t),
                DisabledActions = disabledActionInfo.DisabledActions,
            };

            m_difficultyInfos[difficulty] = result;
            return result;
        }


        /// <summary>
        /// Keyed by the exact float difficulty, so 2.5 and 2.50001 are cached as separate entries.
        /// </summary>
        private Dictionary<float, DifficultyInfo> m_difficultyInfos = new Dictionary<float, DifficultyInfo>();
    }
}
