using UnityEngine;

namespace RALRENOR.Util
{
	// The other half of the debug Graph's value plotter (GenUtil.cs): the colour its line is drawn in.
	public partial class Channel
	{
		public Color Color;
	}
}
