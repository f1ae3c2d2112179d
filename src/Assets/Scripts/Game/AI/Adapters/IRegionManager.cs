using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Answers where a god may place cards and which territory a point lies in.
	/// </summary>
	public interface IRegionManager
	{
		bool CanSpawn(IRegionOwner god, Vector3 pos);

		int GetRegionId(Vector3 pos);
	}
}
