using UnityEngine;

namespace RALRENOR
{
    public abstract partial class ChooserWidgetElementVisualsBase
    {
        /// <summary>Colour of the cost and pop cap texts while the card can be played.</summary>
        public Color ValidTextColor = Color.white;

        /// <summary>Colour of the cost and pop cap texts while the card cannot be afforded or its cap is reached.</summary>
        public Color InvalidTextColor = Color.red;
    }
}
