/*
 * Allows spawning at any position and reports region 0 everywhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RALRENOR.AI
{
	public class TestRegionManager : IRegionManager
	{
		public bool CanSpawn(IRegionOwner god, Vector3 pos)
		{
			return true;
		}

		public int GetRegionId(Vector3 pos)
		{
			return 0;
		}
	}
}
