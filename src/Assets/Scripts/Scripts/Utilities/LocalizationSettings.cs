/*
 * Asset holding one flag for coloring unlocalized text, created from the asset menu.
 */
using UnityEngine;


namespace RALRENOR.Util
{
    [CreateAssetMenu(menuName = "RALRENOR/Util/LocalizationSettings")]
    public class LocalizationSettings : ScriptableObject
    {
        public bool ColorUnlocalized;
    }
}
