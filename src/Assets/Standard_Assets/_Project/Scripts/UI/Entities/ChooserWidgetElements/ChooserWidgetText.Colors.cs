using UnityEngine;

namespace RALRENOR
{
    public partial class ChooserWidgetText
    {
        /// <summary>The two colours the text alternates between while flashing.</summary>
        public Color FlashOnColor = Color.red;
        /// <summary>
        /// These only alternate during a flash. The resting colour that comes back afterwards is
        /// m_originalColor.
        /// </summary>
        public Color FlashOffColor = Color.white;

        // the text's colour before flashing, put back when the flash ends
        private Color m_originalColor;
    }
}
