/*
 * Holds one achievement's display values: its id, localized name and description, progress against
 * MaxProgress, and whether it is achieved. All of them are set once in the constructor and are
 * readonly after that.
 */
using RALRENOR.UI;

namespace RALRENOR.Achievement
{
    class AchievementPresentationData
    {
        public readonly EAchievementId AchievementId;
        public readonly string LocalizedName;
        public readonly string LocalizedDescription;
        public readonly int Progress;
        public readonly int MaxProgress;
        public readonly bool IsAchieved;

        public AchievementPresentationData(EAchievementId achievementId,
            string localizedName, string localizedDescription,
            int progress, int maxProgress, bool isAchieved)
        {
            AchievementId = achievementId;
            LocalizedName = localizedName;
            LocalizedDescription = localizedDescription;
            Progress = progress;
            MaxProgress = maxProgress;
            IsAchieved = isAchieved;
        }
    }
}
