/*
 * An editor-created asset of shared UI settings. RedColor and BlackColor are looked up in the
 * palette on every read and return its entries closest to pure red and black.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace RALRENOR.UI
{
    [CreateAssetMenu ( menuName = "RALRENOR/UI/UIData" )]
    public class UIData : ScriptableObject
    {
        public const string INFINITY_TINTED = "<sprite=0 tint=1>";

        public GameObject LockButtonOverlay;

        public UIColorPalette Palette;
        public Color RedColor { get { return Palette.FindClosest ( Color.red ); } }
        public Color BlackColor { get { return Palette.FindClosest ( Color.black ); } }
        public Color ClearColor { get { return Color.clear; } }

        [Tooltip("Opacity of disabled elements, e.g. UI Choice Button green prototypes")]
        public float DisabledAlpha;
    }
}
