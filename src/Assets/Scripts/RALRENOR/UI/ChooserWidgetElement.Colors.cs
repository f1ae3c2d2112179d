using UnityEngine;

namespace RALRENOR
{
	public partial class ChooserWidgetElement
	{
		// the highlight elements' material colours before highlighting, one per HighlightElements entry
		private Color[] m_originalColors;
	}
}
