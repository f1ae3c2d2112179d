/*
 * Holds one seat's setup at the table. Awake creates its scroll under ScrollPosition, and Start
 * hides the indicator beam. The beam and reservation flags are set through public calls.
 */
using RALRENOR.UI;
using UnityEngine;

namespace RALRENOR
{
	public class Seat : MonoBehaviour
	{
		public bool AISeat;

		public GameObject IndicatorBeam;
		/// <summary>
		/// Seat numbers use -1 for no seat; MAX_SEATS caps the table at two seats.
		/// </summary>
		public const int INVALID_SEAT_NUMBER = -1;
		public const int MAX_SEATS = 2;
		public PaperScroll ScrollPrefab;
		[HideInInspector]
		public PaperScroll Scroll;
		public Transform ScrollPosition;
		public bool PlayingGame;
		public int SeatNumber;
		public Region[] Regions;

		private God m_god;
		private bool m_reserved;
		private bool m_beamEnabled;

		public void Reserve()
		{
			m_reserved = true;
		}

		public void Awake()
		{
			Scroll = Instantiate(ScrollPrefab, ScrollPosition) as PaperScroll;
		}

		public float BeamFadeDistance = 3f;

		// Use this for initialization
		public virtual void Start()
		{
			_hideBeam();
		}

		public void EnableBeam()
		{
			m_beamEnabled = true;
		}

		public void DisableBeam()
		{
			m_beamEnabled = false;
		}

		private void _showBeam()
		{
			if(IndicatorBeam)
			{
				IndicatorBeam.SetActive(true);
			}
		}

		private void _hideBeam()
		{
			if(IndicatorBeam)
			{
				IndicatorBeam.SetActive(false);
			}
		}
	}
}
