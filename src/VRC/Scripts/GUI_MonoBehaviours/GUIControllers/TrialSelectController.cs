/*
 * Builds the trial selection screen. Awake creates a TrialListController from a prefab inside
 * TrailListContainer, fills it with trials whose ViewOrder is at least 1 in ascending order, sets
 * up scrollbar stepping and shows the list. A trial action handler set before Awake is held in
 * m_pendingHandler and handed over once the list exists. Back raises BackButtonPressed.
 */
using System;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using RALRENOR.GameModes.Trials;

namespace RALRENOR.UI.Controllers
{
	public class TrialSelectController : Controller
	{

		public enum Event
		{
			BackButtonPressed
		}

        public TheTrialsData Data;

		public GameObject TrialListControllerPrefab;
		public GameObject TrialInfoPrefab;

        public Button BackButton;
        public RectTransform TrailListContainer;
        public ScrollbarIncrementer ScrollbarIncrementer;

		private TrialListController m_trialListController;

		/// <summary>
		/// Holds a handler given before the list controller exists; Awake forwards it to the list
		/// and then clears it.
		/// </summary>
		private Action<TrialInstance> m_pendingHandler;
		private ScrollbarIncrementer m_scrollbarIncrementer;

		public override void Awake()
		{
			base.Awake();

			if ( BackButton != null )
			{
				BackButton.onClick.AddListener( OnBackPressed );
			}

			m_trialListController = Instantiate( TrialListControllerPrefab, TrailListContainer.transform ).GetComponent<TrialListController>();
            m_trialListController.ActionButtonText = ScriptLocalization.MNU_Play;

			m_scrollbarIncrementer = m_trialListController.ScrollbarIncrementer;

			if ( m_scrollbarIncrementer )
			{
				// One scroll step spans one trial entry, using the height of the prefab's own
				// rect.
				m_scrollbarIncrementer.ElementHeight = TrialInfoPrefab.GetComponent<RectTransform>().rect.height;
			}

			if ( m_pendingHandler != null )
			{
				m_trialListController.SetTrialActionInvokedHandler( m_pendingHandler );
			}

			// Trials with a ViewOrder below 1 are left out, and the rest are shown by ascending
			// ViewOrder. For example, orders 2, 0 and 1 are shown as 1 then 2.
			var displayedTrials = TheTrialsInstance.Instance.Trials.Where( t => t.TrialData.ViewOrder >= 1 ).OrderBy( t => t.TrialData.ViewOrder ).ToList();

			for ( int i = 0; i < displayedTrials.Count; ++i )
			{
				TrialInstance trialInstance = displayedTrials[i];
				if ( trialInstance != null && trialInstance.TrialData != null )
				{
					AddTrial( trialInstance );
				}
			}

			if ( m_scrollbarIncrementer != null )
			{
				// The element count is set to the number of displayed trials plus ten before
				// SetupStep computes the step.
				m_scrollbarIncrementer.CurrentNumElements = displayedTrials.Count + 10;
				m_scrollbarIncrementer.SetupStep();

				// hack, to jump to top
				m_scrollbarIncrementer.StepHeight = 0.5f;
			}

			m_pendingHandler = null;

			m_trialListController.Show();
		}

		public void AddTrial( TrialInstance trial )
		{
			m_trialListController.AddTrial( trial, TrialInfoPrefab );
		}

		public void RemoveTrial( TrialInstance trial )
		{
			m_trialListController.RemoveTrial( trial );
		}

		public void AddEventHandler( Event evt, Action<Controller> handler )
		{
			_addEventHandler( (int)evt, handler );
		}

		/// <summary>
		/// Works before or after Awake: when there is no list controller yet, the handler waits in
		/// m_pendingHandler.
		/// </summary>
		public void SetTrialActionInvokedHandler( Action<TrialInstance> handler )
		{
			if ( m_trialListController != null )
			{
				m_trialListController.SetTrialActionInvokedHandler( handler );
			}
			else
			{
				m_pendingHandler = handler;
			}
		}

		public override bool IsModal()
		{
			return true;
		}

        public override void OnBackPressed()
        {
            _close();
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }
    }
}
