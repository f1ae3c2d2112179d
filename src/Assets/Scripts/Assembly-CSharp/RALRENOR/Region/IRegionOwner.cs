using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// Who can own a territory region (a live God or the AI's simulated TestGod): its id and the colour the region takes.
	/// </summary>
	public interface IRegionOwner
	{
		string GodID { get; }
		Color TeamColor { get; }
	}
}
