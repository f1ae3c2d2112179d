using System.Collections.Generic;

namespace RALRENOR.Achievement
{
    // Read side of a stat storage: stat counters and achievement state, for the achievements screen and the evaluator.
    interface IStatQuery
    {
        // False until the storage has loaded its stats.
        bool IsStatsReady();

        // The stat's current value; false (and 0) when stats are not ready or the stat is not kept.
        bool TryGetStat(EStatId statId, out int value);

        // The achievements this platform supports.
        ICollection<EAchievementId> GetSupportedAchievements();

        // Name, description, progress and state of one achievement; null when not supported.
        AchievementPresentationData GetPresentationData(EAchievementId achievementId);

        bool HasBeenAchieved(EAchievementId achievementId);
    }
}
