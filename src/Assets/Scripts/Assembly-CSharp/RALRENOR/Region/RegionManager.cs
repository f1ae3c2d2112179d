/*
 * Scene-wide singleton for regions: Awake registers the instance, throwing if one already exists,
 * and gathers the active Regions present at that moment. It answers lookups by ID, name, owner and
 * point, and forwards claim, unclaim and tower-destroyed calls to the regions. Each Region reads
 * its colour and flash settings from this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
	public class RegionManager : MonoBehaviour
	{
		public LayerMask RegionLayer;
		public God LocalGod;

		public bool Flash;
		public float FlashInterval;
		public int Flashes;
		public float TransitionTime;

		public float RegionFadeInTime; // Determines how fast a newly claimed region will gain a faction colour from 0 opacity 
		public Color NeutralColour = Color.grey;

		private RegionList m_regionList = new RegionList();
		private Region[] m_regions => m_regionList.m_regions;

		public static RegionManager Instance { get; private set; }

		public void Awake()
		{
			if (Instance != null)
			{
				throw new Exception(
					"More than one RegionManager in the scene. Haven't you watched Highlander?");
			}
			Instance = this;
			_collectAllRegions();
		}

		private void Start()
		{
		}

		public int NumRegionsOwnedByGod(IRegionOwner god)
		{
			return m_regionList.NumRegionsOwnedByGod(god);
		}

		public Region GetRegionUnderPoint(Vector3 point)
		{
			return GetRegionUnderPoint(point, RegionLayer);
		}

		public static Region GetRegionUnderPoint(Vector3 point, int regionMask)
		{
			RaycastHit info;
			// Casts down from 100 units above the point over 1000 units, so colliders from 100
			// above to 900 below can be hit; the Region may sit on the hit collider or any parent.
			if (Physics.Raycast(new Ray(point + 100f * Vector3.up, Vector3.down), out info, 1000f, regionMask))
			{
				Region region = info.collider.gameObject.GetComponentInParent<Region>();
				if (region != null)
				{
					return region;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first match in collection order; GetRegionsWithID returns every match.
		/// </summary>
		public Region GetRegionWithID(int id)
		{
			for (int i = 0; i < m_regions.Length; i++)
			{
				if (m_regions[i].ID == id)
				{
					return m_regions[i];
				}
			}

			return null;
		}

		public List<Region> GetRegionsWithID(int id)
		{
			List<Region> retVal = new List<Region>();

			for (int i = 0; i < m_regions.Length; i++)
			{
				if (m_regions[i].ID == id)
				{
					retVal.Add(m_regions[i]);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Only the owned regions' adjacency lists are searched, so a link stored just on
		/// regionToFind's side does not count.
		/// </summary>
		public bool IsRegionAdjacentToClaimedRegion(Region regionToFind, IRegionOwner god)
		{
			for (int i = 0; i < m_regions.Length; i++)
			{
				var curr = m_regions[i];
				if (curr.OwnerGod == god)
				{
					for (int j = 0; j < curr.AdjacentRegions.Length; j++)
					{
						if (curr.AdjacentRegions[j] == regionToFind)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public void UnclaimRegion(Region region, God ownerGod)
		{
			region.Unclaim(ownerGod);
		}

		/// <summary>
		/// Matches GameObject names, so every region with that name is claimed.
		/// </summary>
		public void ClaimRegionByName(string regionName, God god)
		{
			m_regionList.ForEveryRegion(r => {
				if (r.name == regionName)
				{
					r.Claim(god);
				}
			});
		}

		public void UnclaimRegionByName(string regionName, God god)
		{
			m_regionList.ForEveryRegion(r => {
				if (r.name == regionName)
				{
					r.Unclaim(god);
				}
			});
		}

		/// <summary>
		/// Each region ignores towers it does not hold.
		/// </summary>
		public void OnTowerDestroyed(Tower tower)
		{
			m_regionList.ForEveryRegion(r => {
				r.OnTowerDestroyed(tower);
			});
		}
		
		public void OnTrapDestroyed(Trap trap)
		{
			
		}
		private void _collectAllRegions()
		{
			m_regionList.CollectAllRegions();
		}
	}
}
