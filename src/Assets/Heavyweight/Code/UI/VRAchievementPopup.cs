/*
 * Popup for one achievement that shows its localized name and its normal and highlight icons,
 * looked up by achievement id.
 */
using TMPro;
using RALRENOR.Achievement;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    // @CTK Exclude Class
    public class VRAchievementPopup : VRPopup
    {
        public Image AchievementIcon;
        public Image AchievementIconHighlight;
        public TMP_Text AchievementTitle;
        public AchievementIcons AchievementIcons;

        public void SetupFromAchievement(EAchievementId id)
        {
            var info = AchievementPresentationInfo.GetFor(id);
            AchievementTitle.SetLocTerm(info.NameLocId);
            // Both icon sprites come from the same AchievementIcons entry for the id.
            var icon = AchievementIcons.AchievementIcon[id];
            AchievementIcon.sprite = icon.NormalIcon;
            AchievementIconHighlight.sprite = icon.HighlightIcon;
        }
    }
}
