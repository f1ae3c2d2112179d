/*
 * Shows a trial's title, chapter, flavour text, medal panel and star requirements, and raises Back
 * or Next through the base Controller's handlers. TheTrialsController calls Init, uses Next to
 * mark the trial seen and scroll on, and uses Back to close the menu. While no trials instance is
 * held, Update builds one from Data and shows Trials[TrialTestIndex]. The _layout inspector button
 * clears the instance to force that rebuild.
 */
using System;
using TMPro;
using RALRENOR.GameModes.Trials;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class TrialDescriptionController : Controller
	{
		public TheTrialsData Data;

		public TrialMedalPanel  MedalPanel;

		public TextMeshProUGUI TrialName;
		public TextMeshProUGUI ChapterText;
		public TextMeshProUGUI TrialDescription;
		public TextMeshProUGUI[] StarReqText;

		public Button BackButton;

		public Button NextButton;

		public void Init(TrialInstance trialInstance)
        {
			m_theTrials = TheTrialsInstance.Instance;

			var trialData = trialInstance.TrialData;
			TrialName.SetLocTerm(trialData.Title);
			ChapterText.SetLocTerm("MNU_ChapterX", "X", trialData.Chapter);
			TrialDescription.SetLocTerm(trialData.FlavourText);
			MedalPanel.Init(trialInstance, trialInstance.StarsEarned);

			BackButton.onClick.AddListener(OnBackPressed);
			NextButton.onClick.AddListener(() => _triggerHandlerIfPresent((int)Event.Next));
			for (int i = 0; i < StarReqText.Length; ++i)
			{
				var star = StarReqText[i];
				// Requirement texts are numbered in reverse: with three entries the first reads
				// round 3 and the last round 1.
				int round = StarReqText.Length - i;
				star.SetLocTerm(trialData.StarReqText[i], "ROUND", round);
			}
		}

		TheTrialsInstance m_theTrials;
        public enum Event
        {
			Back,
			Next
        }




        public override void OnBackPressed()
        {
			_triggerHandlerIfPresent((int)Event.Back);
        }

        public int TrialTestIndex;
        public override void Update()
        {
			base.Update();
            if (m_theTrials == null)
            {
				m_theTrials = new TheTrialsInstance(Data);
				m_theTrials.CurrentTrial = m_theTrials.Trials[TrialTestIndex];
				Init(m_theTrials.CurrentTrial);
			}
		}

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
			_addEventHandler((int)evt, handler);
        }

		[Sirenix.OdinInspector.Button]
		private void _layout()
        {
			m_theTrials = null;
        }
    }
}
