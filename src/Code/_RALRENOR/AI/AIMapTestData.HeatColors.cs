using UnityEngine;

namespace RALRENOR.AI
{
	public partial class AIMapTestData
	{
		/// <summary>
		/// The heat view's colour scale, from the lowest weight to the highest (GetColor blends between neighbours).
		/// </summary>
		[Sirenix.OdinInspector.TabGroup("Weights")]
		public Color[] HeatColors = new Color[] { Color.red, Color.yellow, Color.green, Color.blue };
	}
}
