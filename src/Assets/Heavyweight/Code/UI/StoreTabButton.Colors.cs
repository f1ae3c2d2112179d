using UnityEngine;

namespace RALRENOR.Shop
{
    public partial class StoreTabButton
    {
        // the tab image's colour as authored: shown when selected, dimmed by DimAmount when not
        private Color m_originalColor;
    }
}
