/*
 * Shows a trial match's summary: the match number title, earned stars, rules and enemy strengths,
 * with Back and Play buttons that raise Back and Play events. Init builds everything from a match
 * result and match data. If Update finds that Init never ran, it creates test data from Data,
 * TrialTestIndex and MatchTestIndex and calls Init itself.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System;
using RALRENOR.GameModes.Trials;
using TMPro;

namespace RALRENOR.UI.Controllers
{
	public class TrialMatchInfoController : Controller
	{

		public enum Event
		{
			Back,
			Play
		}

        public RALRENOR.GameModes.Trials.TheTrialsData Data;
        public CommonData CommonData;

        public TextMeshProUGUI TrialName;
		public TrialRulesPanel RulesPanel;
		public EnemyStrengthsPanel StrengthsPanel;
		public Image[] Stars;

		public Button BackButton;
		public Button PlayButton;
		
		public UIColorPalette Palette;

		public int TrialTestIndex;
		public int MatchTestIndex;

		private TheTrialsInstance m_theTrials;

		public void Init(
			GameModes.Trials.MatchResult matchResult,
			MatchData matchData,
			int matchNumber)
		{
			m_theTrials = TheTrialsInstance.Instance;

			TrialName.SetLocTerm( "MNU_MatchNumber", "0", matchNumber );

			BackButton.onClick.AddListener(OnBackPressed);
			PlayButton.onClick.AddListener(() => { _triggerHandlerIfPresent((int)Event.Play); });

			Color starColor = Palette.FindClosest(Color.red);

			// Colours the first-child Graphic of the first N star images, where N is the result's
			// stars, or 0 when there is no result. For example, 2 stars over 3 images colours
			// indices 0 and 1 and leaves the third unchanged.
			for (int i = 0; i < Stars.Length; ++i)
			{
				var star = Stars[i];
				int starsToShow = matchResult != null ? matchResult.Stars : 0;
				if (i + 1 <= starsToShow)
				{
					star.transform.GetChild(0).GetComponent<Graphic>().color = starColor;
				}
			}

            // The trial instance is looked up from the match data so that the rules panel can read
            // its game mode and rule text.
            TrialInstance trialInstance = m_theTrials.GetTrialInstance(matchData);

            RulesPanel.Setup( trialInstance, matchData );
			StrengthsPanel.Setup( matchData );
		}

		public override void Update()
		{
			base.Update();

			if (m_theTrials == null)
			{
				m_theTrials = new TheTrialsInstance( Data );
				m_theTrials.CurrentTrial = m_theTrials.Trials[TrialTestIndex];

				MatchData matchData = m_theTrials.CurrentTrial.TrialData.Matches[MatchTestIndex];
				Init(new GameModes.Trials.MatchResult( matchData, 0, 0, 1, 123f ), matchData, MatchTestIndex + 1 );
			}
		}

		public void AddEventHandler(Event evt, Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		public override void OnBackPressed()
		{
			_triggerHandlerIfPresent((int)Event.Back);
		}

		/// <summary>
		/// Clearing m_theTrials makes the next Update rebuild the test data and run Init again.
		/// </summary>
		[Sirenix.OdinInspector.Button]
		private void _layout()
		{
			m_theTrials = null;
		}
	}
}
