/*
 * Game state that, on entry, instantiates an achievements page and pushes it onto the paper
 * scroll. Its back button switches the parent to ReturnState and pops that page.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
	public class AchievementsState : GameState
	{
		public AchievementController ControllerPrefab;
		public GameState ReturnState;

		private AchievementController m_controller;

		protected override void _onEnterState()
		{
			base._onEnterState();
			if (ControllerPrefab == null)
			{
				return;
			}

			// A fresh controller is made on every entry. Without a prefab, the state enters with
			// no page pushed.
			m_controller = Instantiate(ControllerPrefab);
			m_controller.AddEventHandler(AchievementController.Event.BackButtonPressed, _onBackPressed);

			MainUI.Instance.PaperScroll.PushPage(m_controller);
		}

		private void _onBackPressed(Controller source)
		{
			// Back presses that arrive after this state's object is inactive are ignored.
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			ParentState.SwitchState(ReturnState);
			MainUI.Instance.PaperScroll.PopPage(true);
        }

	}
}
