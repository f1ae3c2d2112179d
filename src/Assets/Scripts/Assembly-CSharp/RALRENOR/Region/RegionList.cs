/*
 * Snapshot of the Region objects found in the scene, with whole-list iteration and an owner count;
 * CollectAllRegions must run first.
 */
using System;
using UnityEngine;

namespace RALRENOR
{
	public class RegionList
	{
		public Region[] m_regions;

		public void CollectAllRegions()
		{
			m_regions = GameObject.FindObjectsOfType<Region>();
		}

		public void ForEveryRegion(Action<Region> action)
		{
			for (int i = 0; i < m_regions.Length; i++)
			{
				action(m_regions[i]);
			}
		}

		public int NumRegionsOwnedByGod(IRegionOwner god)
		{
			var sum = 0;
			for (int i = 0; i < m_regions.Length; i++)
			{
				// Reference comparison, so passing null counts unclaimed regions.
				if (m_regions[i].OwnerGod == god)
				{
					sum++;
				}
			}

			return sum;
		}
	}
}
