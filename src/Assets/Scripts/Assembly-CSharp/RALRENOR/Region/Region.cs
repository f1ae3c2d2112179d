/*
 * Holds one map region's owner, neighbours and towers, and animates the border colour of its mesh.
 * Awake finds the mesh and hides it. Update copies colour and timing settings from RegionManager
 * once it exists, then each frame advances a flash or plain transition and a fade-in before
 * writing the colour to the material. Claim snaps to the owner's colour and starts the fade-in.
 * Unclaim, also reached when a flag tower is destroyed, heads back to the neutral colour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dreamteck.Splines;
using UnityEngine;

namespace RALRENOR
{
	public partial class Region : MonoBehaviour
	{
		public int ID;
		public IRegionOwner OwnerGod;
		public bool CanBeOwned = true;
		public Region[] AdjacentRegions;
		public Transform FlagLocation;
		public int HUDIndex;

		public CameraPosition BlueCameraPosition;
		public CameraPosition RedCameraPosition;

		private List<Tower> m_towers;
		private MeshRenderer m_visuals;

		private Color m_originalColor = Color.white;
		private float m_colorLerp;
		private float m_colorTime = 0.125f;
		private float m_fadeInTime;
		private float m_elapedFadeTime = 0;

		private int m_currentFlash;
		private int m_totalFlashes;

		private int m_shaderColourID;
		private int m_shaderAlphaID;
		private int m_shaderMasterAlphaID;

		private bool m_grabbedNeutralColours;

		private bool m_fadingIn;
		private bool m_flashing;

		public void Awake()
		{
			m_towers = new List<Tower>();
			if (m_visuals == null)
			{
				// If several active children carry a PathGenerator, the last one found supplies
				// the mesh; it starts transparent with master alpha 0 until a Claim fades it in.
				for (int i = 0; i < transform.childCount; i++)
				{
					var child = transform.GetChild(i);
					if (child.gameObject.activeInHierarchy && child.GetComponent<PathGenerator>() != null)
					{
						m_visuals = child.GetComponent<MeshRenderer>();
						m_shaderColourID = Shader.PropertyToID("_BorderColor");
						m_shaderAlphaID = Shader.PropertyToID("_GlowAlpha");
						m_shaderMasterAlphaID = Shader.PropertyToID("_MasterAlpha");
						m_visuals.material.color = new Color(0,0,0,0);
						m_visuals.material.SetFloat(m_shaderMasterAlphaID,0);
						m_fadingIn = false;
					}
				}
			}

			m_grabbedNeutralColours = false;
		}
		
		public void Update()
		{
			var deltaTime = Time.deltaTime;
			// Retried each frame until RegionManager.Instance exists; after that the settings are
			// read only once.
			if (!m_grabbedNeutralColours && RegionManager.Instance != null)
			{
				m_neutralColour = RegionManager.Instance.NeutralColour;
				if (RegionManager.Instance.Flash)
				{
					// Each flash is two legs, out and back; e.g. Flashes 3 and FlashInterval 1.2
					// give 6 legs of 0.2 s each.
					m_totalFlashes = RegionManager.Instance.Flashes * 2;
					m_colorTime = RegionManager.Instance.FlashInterval / m_totalFlashes;
				}
				else
				{
					m_colorTime = RegionManager.Instance.TransitionTime;
				}

				m_fadeInTime = RegionManager.Instance.RegionFadeInTime;
				m_grabbedNeutralColours = true;
			}

			// m_colorLerp runs from 0 to 1 per leg, and the leg count rises each time it fills;
			// odd legs fade from the target back to the original colour, even legs fade toward the
			// target.
			if (m_flashing && m_currentFlash <= m_totalFlashes)
			{
				m_colorLerp += deltaTime/m_colorTime;
				m_colorLerp = Mathf.Clamp01(m_colorLerp);
				if (m_colorLerp >= 1f)
				{
					m_colorLerp = 0;
					m_currentFlash++;
				}

				if (m_currentFlash%2 == 1)
				{
					m_currentColor = Color.Lerp(m_targetColor, m_originalColor, m_colorLerp);
				}
				else
				{
					m_currentColor = Color.Lerp(m_originalColor, m_targetColor, m_colorLerp);
				}
			}
			else if (m_currentColor != m_targetColor)
			{
				// Plain transition from the original colour to the target, stopping once they
				// match.
				m_colorLerp += deltaTime/m_colorTime;
				m_colorLerp = Mathf.Clamp01(m_colorLerp);
				m_currentColor = Color.Lerp(m_originalColor, m_targetColor, m_colorLerp);
			}

			if (m_fadingIn && m_visuals)
			{
				m_elapedFadeTime += deltaTime;
				var lerp = Mathf.Clamp01(m_elapedFadeTime/m_fadeInTime);
				m_visuals.material.SetFloat(m_shaderMasterAlphaID,lerp);
				// The threshold ends the fade once the clamped value has in effect reached 1.
				if (lerp >= 0.99999f)
				{
					m_fadingIn = false;
				}
			}
			_updateColor();
		}

		public void Claim(IRegionOwner god)
		{
			m_originalColor = god.TeamColor;
			if (m_visuals)
			{
				m_visuals.material.SetColor(m_shaderColourID,m_originalColor);
			}

			OwnerGod = god;
			// Current and target both take the owner colour, so no transition runs and only the
			// fade-in plays.
			m_currentColor = m_originalColor;
			m_targetColor = m_originalColor;
			m_fadingIn = true;

			_updateColor();
		}

		public bool IsClaimed()
		{
			return OwnerGod != null;
		}

		public void Unclaim(IRegionOwner god)
		{
			// The original colour stays the previous owner's, so the transition or flashes run
			// from that colour to neutral.
			m_targetColor = m_neutralColour;
			m_colorLerp = 0;

			if (RegionManager.Instance != null && RegionManager.Instance.Flash)
			{
				m_flashing = true;
			}

			OwnerGod = null;
		}

		public void AddTower(Tower tower)
		{
			if (!m_towers.Contains(tower))
			{
				m_towers.Add(tower);
			}
		}

		public void OnTowerDestroyed(Tower tower)
		{
			if (m_towers.Contains(tower))
			{
				m_towers.Remove(tower);
				// Only flag towers release ownership; other towers are just removed from the list.
				if ((tower as FlagTower) != null)
				{
					if (OwnerGod != null)
						Unclaim(OwnerGod);
				}
			}
		}

		/// <summary>
		/// Depth-first visit of this region and each region reachable through AdjacentRegions; the
		/// shared set visits each one at most once despite cycles, and null or destroyed entries
		/// are skipped.
		/// </summary>
		public void VisitRegionAndNeighbours(Action<Region> onVisit, HashSet<Region> visited = null)
		{
			if (visited == null)
				visited = new HashSet<Region>();
			onVisit(this);
			visited.Add(this);

			for (int i = 0; i < AdjacentRegions.Length; i++)
			{
				var adj = AdjacentRegions[i];
				if (adj && !visited.Contains(adj))
					adj.VisitRegionAndNeighbours(onVisit, visited);
			}
		}

		private void _updateColor()
		{
			if (m_visuals)
			{
				m_visuals.material.SetColor(m_shaderColourID, m_currentColor);
			}
		}

		public override string ToString()
		{
			return "region:" + ID;
		}

		#region Debug

		/// <summary>
		/// Calls to this method compile away unless REGION_DEBUG is defined.
		/// </summary>
		[Conditional("REGION_DEBUG")]
		public void Log(object o)
		{
		}

		#endregion
	}
}
