using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// An editor probe that scores a map point for a god, shown as the AI map's heat view (AIMapTestData.WeightingFunc).
	/// </summary>
	public interface IWeightingFunc
	{
		float Weight(IGod god, Vector3 pos);
	}
}
