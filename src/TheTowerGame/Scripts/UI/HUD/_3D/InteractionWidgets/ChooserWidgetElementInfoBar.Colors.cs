using UnityEngine;

namespace RALRENOR {
	public partial class ChooserWidgetElementInfoBar {
		/// The colour the cost and pop cap texts blink to when the card cannot be afforded or the cap is reached.
		public Color FlashColor = Color.red;

		// the texts' colours as the prefab set them, restored after a flash or a temporary colour
		private Color m_spawnCostColor;
		/// <summary>
		/// These must be read before the first flash, or the restore would bring back the flash
		/// colour.
		/// </summary>
		private Color m_popCapColor;
	}
}
