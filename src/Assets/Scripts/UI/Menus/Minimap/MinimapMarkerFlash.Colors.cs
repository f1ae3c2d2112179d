using UnityEngine;

namespace RALRENOR.UI
{
	public partial class MinimapMarkerFlash
	{
		/// The colour the marker pulses toward while flashing (weighted by FlashColorAmount).
		public Color FlashColor = Color.red;

		// the marker's own colour, restored when the flashing stops
		private Color m_trueColor;
	}
}
