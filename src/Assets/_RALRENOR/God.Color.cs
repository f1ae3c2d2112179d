using UnityEngine;

namespace RALRENOR
{
	public partial class God
	{
		/// <summary>
		/// The god's primary colour, taken from the player data list for its seat when the seat is assigned
		/// (the tint of its units, towers, regions and minimap markers).
		/// </summary>
		public Color Color { get; private set; }
	}
}
