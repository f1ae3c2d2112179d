using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Units
{
	/// <summary>
	/// The Undying Horror's body, launched when it dies: it dives along an arc from where it was spawned to its
	/// landing point, tinted with its god's colour, then calls back (the cocoon forms there) and removes itself.
	/// </summary>
	public class UndyingHorrorBody : MonoBehaviour
	{
		public float FlightTime = 1.0f;
		public float ArcHeight = 1.0f;
		/// <summary>Speed of the spin around the flight direction, in degrees per second.</summary>
		public float SpinSpeed = 360.0f;
		public List<Renderer> VisualsToColor = new List<Renderer>();

		private Action m_landedCallback;
		private Vector3 m_startPosition;
		private Vector3 m_landingPosition;
		private bool m_hasLandingPosition;
		private bool m_landed;
		private float m_elapsed;

		public void Awake()
		{
			m_startPosition = transform.position;
			if (VisualsToColor.Count == 0)
			{
				VisualsToColor.AddRange(GetComponentsInChildren<Renderer>(true));
			}
		}

		public void SetLandedCallback(Action callback)
		{
			m_landedCallback = callback;
		}

		/// <summary>Starts the flight from where the body is now to <paramref name="landingPosition"/>.</summary>
		public void SetLandingPosition(Vector3 landingPosition)
		{
			m_startPosition = transform.position;
			m_landingPosition = landingPosition;
			m_hasLandingPosition = true;
			m_elapsed = 0.0f;
			m_landed = false;
		}

		public void SetColor(Color color)
		{
			SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(VisualsToColor, color.ToString());
			TeamColors.SetTeamColorOnRenderers(VisualsToColor, color);
		}

		public void Update()
		{
			if (!m_hasLandingPosition || m_landed)
			{
				return;
			}

			m_elapsed += Time.deltaTime;
			float t = FlightTime > 0.0f ? Mathf.Clamp01(m_elapsed / FlightTime) : 1.0f;

			Vector3 pos = Vector3.Lerp(m_startPosition, m_landingPosition, t);
			pos.y += ArcHeight * 4.0f * t * (1.0f - t);
			Vector3 flight = pos - transform.position;
			transform.position = pos;
			if (flight.sqrMagnitude > 0.000001f)
			{
				transform.rotation = Quaternion.LookRotation(flight) * Quaternion.Euler(0.0f, 0.0f, SpinSpeed * m_elapsed);
			}

			if (t >= 1.0f)
			{
				_land();
			}
		}

		private void _land()
		{
			m_landed = true;
			transform.position = m_landingPosition;
			if (m_landedCallback != null)
			{
				m_landedCallback();
			}
			Destroy(gameObject);
		}
	}
}
