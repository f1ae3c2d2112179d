/*
 * In Awake, rebuilds the icon asset's lookup. For each number from StartNumber to EndNumber
 * inclusive, it loads a normal and a highlight sprite from Resources and keys them by the
 * achievement id one below that number.
 */
using RALRENOR.Achievement;
using RALRENOR.UI;
using UnityEngine;

public class AchievementIconSetter : MonoBehaviour
{
    public AchievementIcons IconAsset;

    public int StartNumber;
    public int EndNumber;

    void Awake()
    {
        IconAsset.AchievementIcon.Clear();

        for (int i = StartNumber; i <= EndNumber; ++i)
        {
            AchievementIcons.AchievementIconPair icon = new AchievementIcons.AchievementIconPair();
            // Pads to two digits: 7 loads Achievement07 and Achievement07_Highlight, while 12
            // stays 12.
            string number = i < 10 ? "0" + i : "" + i;
            icon.NormalIcon = Resources.Load<Sprite>("Achievements/Achievement" + number);
            icon.HighlightIcon = Resources.Load<Sprite>("Achievements/Achievement" + number + "_Highlight");

            // Number 1 maps to id value 0. A sprite missing from Resources loads as null and is
            // stored as null.
            IconAsset.AchievementIcon.Add((EAchievementId)(i-1), icon);
        }
    }
}
