using UnityEngine;

namespace RALRENOR
{
	public partial class Region
	{
		/// <summary>The border colour of an unowned region, read once from RegionManager.NeutralColour.</summary>
		private Color m_neutralColour = Color.grey;
		/// <summary>The border colour shown this frame, on its way from m_originalColor to m_targetColor.</summary>
		private Color m_currentColor = Color.white;
		/// <summary>The border colour the region fades (or flashes) toward.</summary>
		private Color m_targetColor = Color.white;
	}
}
