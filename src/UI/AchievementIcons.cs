/*
 * Asset that maps achievement ids to a pair of sprites, one normal and one highlighted; deriving
 * from Odin's SerializedScriptableObject lets the dictionary be serialized and edited.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.UI
{
    [CreateAssetMenu(menuName = "RALRENOR/UI/AchievementIcons")]
    public class AchievementIcons : SerializedScriptableObject
    {
        public struct AchievementIconPair
        {
            public Sprite NormalIcon;
            public Sprite HighlightIcon;
        }

        public Dictionary<Achievement.EAchievementId, AchievementIconPair> AchievementIcon;
    }
}
