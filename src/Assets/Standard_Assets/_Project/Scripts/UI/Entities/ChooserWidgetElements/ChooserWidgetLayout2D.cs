/*
 * Holds the anchor transforms for one 2D widget layout. The 2D card reads the expanded-tooltip
 * positions here to place the info tooltip.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VR;
using TMPro;
using UnityEngine.Animations;
using UnityEngine.UI;

namespace RALRENOR
{
    public class ChooserWidgetLayout2D : MonoBehaviour
    {
        public Transform[] PrimarySlots;
        public Transform[] SecondarySlots;
        public Transform ManaPosition;
        public Transform InfoTogglePosition;
        public Transform ExpandedTooltipBasePosition;
        public Transform ExpandedTooltipSwapPosition;
        public Sprite CustomBackground;
    }
}
