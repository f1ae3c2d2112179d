/*
 * Editor helper: Odin's Button attribute adds an inspector button that snaps this object's UI
 * colours to the required Palette.
 */
using Sirenix.OdinInspector;
using RALRENOR.AI;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    //@CTK Exclude Class
    public class UIColorFixer : MonoBehaviour
    {
        [Required]
        public UIColorPalette Palette;

        [Button]
        public void FixColors()
        {
            Palette.FixColors(gameObject);
        }
    }
}
