/*
 * Shows a tutorial page on the paper scroll. The controller is created once and reused, takes the
 * clip index set by SetTutorialIndex, and is pushed on each entry. Its back button either
 * collapses the scroll to one page or pops the page and returns to ReturnState.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class TutorialState : GameState
    {
        public TutorialController ControllerPrefab;
        public GameState ReturnState;
        private TutorialController m_controller;
        private int m_index;

        public void SetTutorialIndex(int index)
        {
            m_index = index;
        }

        protected override void _onEnterState()
        {
            if (m_controller == null)
            {
                m_controller = Instantiate(ControllerPrefab);
                // The handler is registered only when the controller is created, so re-entering
                // the state does not add it twice.
                m_controller.AddEventHandler(TutorialController.Event.BackButtonPressed, _onBackButtonPressed);
            }
            m_controller.SetClipIndex(m_index);
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        private void _onBackButtonPressed(Controller source)
        {
            // Ignores back presses while this state's object is inactive.
            if (!gameObject.activeInHierarchy)
                return;

            // if only the main menu was in the stack before the tutorial, and the player pressed back
            // the main menu, go to first-time user instead
            var controllers = MainUI.Instance.PaperScroll.GetStackAsArray();
            if (controllers.Length > 1 &&
                controllers[1].GetType() == typeof(FirstTimeUserController))
            {
                MainUI.Instance.PaperScroll.PopAllButOnePage();
            }
            // otherwise, act normally
            else
            {
                MainUI.Instance.PaperScroll.PopPage();
                ParentState.SwitchState(ReturnState);
            }
        }
    }
}
