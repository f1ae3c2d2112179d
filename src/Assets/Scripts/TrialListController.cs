/*
 * Keeps a scrolling list of TrialInfoController rows, one per added TrialInstance, and forwards a
 * row's action button press to a single handler as the chosen trial. Set ActionButtonText before
 * AddTrial, since each row copies it when created. Set the handler with
 * SetTrialActionInvokedHandler before any row can be pressed.
 */
using System.Collections.Generic;
using TMPro;
using RALRENOR.GameModes.Trials;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class TrialListController : Controller
	{
		public RectTransform ContentContainer;
		public string ActionButtonText
        {
			get; set;
        }
		public ScrollbarIncrementer ScrollbarIncrementer;

		private List<TrialInfoController> m_trialControllers = new List<TrialInfoController>();
		private System.Action<TrialInstance> m_trialChosenHandler;

		/// <summary>
		/// Instantiates the row under ContentContainer, fills it, subscribes to its action button,
		/// shows it and tracks it for later removal.
		/// </summary>
		public void AddTrial(TrialInstance trial, GameObject trialInfoPrefab)
		{
			GameObject obj = Instantiate(trialInfoPrefab, ContentContainer);
			var trialInfoController = obj.GetComponent<TrialInfoController>();

			trialInfoController.SetTrial(trial);

			trialInfoController.ButtonText = ActionButtonText;
			trialInfoController.AddEventHandler(TrialInfoController.Event.ActionButtonPressed, _onTrialActionInvoked);

			trialInfoController.Show();
			m_trialControllers.Add(trialInfoController);
		}

		/// <summary>
		/// Matches by reference and removes only the first matching row, destroying its GameObject
		/// too.
		/// </summary>
		public void RemoveTrial(TrialInstance trial)
		{
			for (int i = 0; i < m_trialControllers.Count; ++i)
			{
				if (m_trialControllers[i].Trial == trial)
				{
					Destroy(m_trialControllers[i].gameObject);
					m_trialControllers.RemoveAt(i);
					break;
				}
			}
		}

		public void RefreshTrial(TrialInstance trial)
		{
            for (int i = 0; i < m_trialControllers.Count; ++i)
            {
                if (m_trialControllers[i].Trial == trial)
                {
					m_trialControllers[i].ProgressTextField.text = 68.ToString();
				}
            }
		}

		public void SetTrialActionInvokedHandler(System.Action<TrialInstance> handler)
        {
			m_trialChosenHandler = handler;
		}

		/// <summary>
		/// Receives the row that raised the event and passes its Trial on. A source of another type
		/// throws, and calling with no handler set throws a NullReferenceException.
		/// </summary>
		void _onTrialActionInvoked(Controller source)
        {
			TrialInfoController infoController = source as TrialInfoController;
			if(infoController == null)
            {
				throw new System.Exception("_onTrialActionInvoked invoked but the invoking controller isn't a TrialInfoController");
            }
			m_trialChosenHandler(infoController.Trial);
		}
	}
}
