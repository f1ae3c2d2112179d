/*
 * Provides in-memory stats for when no achievement platform exists, acting as both IStatStorage
 * and IStatQuery. Enabling it creates the AchievementManager and starts a 2 second realtime delay
 * before the stat list exists. Until then writes are logged and dropped, and reads report failure
 * with 0. Nothing is saved, the supported achievements list is empty, and presentation and
 * achieved queries return null and false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Achievement.StorageImpl
{
    // Implementation that does absolutely nothing. No platform for Achievements = no need for (most) IStatStorage functions.
    class NullStatsAndAchievements : MonoBehaviour, IStatStorage, IStatQuery
    {
        private const string k_LogPrefix = "#achievements# ";

        /// <summary>
        /// Overwrites any earlier value for statId.
        /// </summary>
        void IStatStorage.SetStat(EStatId statId, int value)
        {
            if (IsStatsValid == false)
            {
                RALRENORLog.Error($"{k_LogPrefix}Cannot set stats: not ready.");
                return;
            }

            m_IntStats[statId] = value;
        }

        void IStatStorage.IncrementCounter(EStatId statId, int increment)
        {
            if (IsStatsValid == false)
            {
                RALRENORLog.Error($"{k_LogPrefix}Cannot set stats: not ready.");
                return;
            }

            // A missing stat counts as 0, so the first increment of 1 stores 1.
            int updated;
            if (m_IntStats.TryGetValue(statId, out updated) == false)
                updated = 0;
            m_IntStats[statId] = updated + increment;
        }

        void IStatStorage.SetIfIncrement(EStatId statId, int value)
        {
            if (IsStatsValid == false)
            {
                RALRENORLog.Error($"{k_LogPrefix}Cannot set stats: not ready.");
                return;
            }

            // Stores the larger of the new and stored values, with a missing stat treated as 0.
            // Example: stored 5 and value 3 keeps 5; a missing stat with value -2 stores 0.
            int updated;
            if (m_IntStats.TryGetValue(statId, out updated) == false)
                updated = 0;
            m_IntStats[statId] = System.Math.Max(value, updated);
        }

        /// <summary>
        /// Returns false without doing anything while stats are not ready. Otherwise it drops all
        /// stats and schedules a fresh empty list, so for the next 2 seconds every call sees stats
        /// as not ready.
        /// </summary>
        bool IStatStorage.ResetStatsAndAchievements()
        {
            if (IsStatsValid == false)
                return false;
            m_IntStats = null;
            StartCoroutine(_initStatsAfterDelay());
            return true;
        }

        void IStatStorage.SuggestWriteOut()
        {
        }

        // read (IStatQuery):

        bool IStatQuery.IsStatsReady()
        {
            return IsStatsValid;
        }

        bool IStatQuery.TryGetStat(EStatId statId, out int value)
        {
            if (IsStatsValid == false)
            {
                RALRENORLog.Error($"{k_LogPrefix}Stats not valid.");
                value = 0;
                return false;
            }

            // A stat never written reads as 0, and the call still returns true.
            if (m_IntStats.TryGetValue(statId, out value) == false)
                value = 0;
            return true;
        }

        ICollection<EAchievementId> IStatQuery.GetSupportedAchievements()
        {
            return k_SupportedAchievements;
        }

        AchievementPresentationData IStatQuery.GetPresentationData(EAchievementId achievementId)
        {
            return null;
        }

        bool IStatQuery.HasBeenAchieved(EAchievementId achievementId)
        {
            return false;
        }

        // Unity:

        private void OnEnable()
        {
            // AchievementManager.Create throws when an instance already exists, so Destroy must
            // run before this component is enabled again.
            AchievementManager.Create(this, this);
            m_IntStats = null;          // <-- Fixes logErrors from command in Ui_StartScreen to get achievements when not valid.
            StartCoroutine(_initStatsAfterDelay());
        }

        private IEnumerator _initStatsAfterDelay()
        {
            // Realtime wait, so the delay is the same regardless of Time.timeScale.
            yield return new WaitForSecondsRealtime(2f);
            m_IntStats = new SortedList<EStatId, int>();
        }

        private bool IsStatsValid
        {
            // Readiness is simply whether the stat list exists; a null list means not ready.
            get { return m_IntStats != null; }
        }
        
        /// <summary>
        /// Empty, so GetSupportedAchievements reports none.
        /// </summary>
        private static readonly EAchievementId[] k_SupportedAchievements = new EAchievementId[]
        {
        };

        private SortedList<EStatId, int> m_IntStats;
    }
}
