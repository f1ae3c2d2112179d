/*
 * Shows the single-player menu and routes its buttons to trial selection, practice setup or back.
 */
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates
{
    public class SinglePlayerNavState : GameState
    {
        public SinglePlayerController SinglePlayerControllerPrefab;

        public GameState ReturnState;
        public GameState TrialSelectState;
        public GameState SetupPracticeModeState;
        private SinglePlayerController m_controller;

        protected override void _onEnterState()
        {
            // The page is built and pushed only on the first entry; later entries reuse the
            // controller and push nothing.
            if (m_controller == null) {
                m_controller = Instantiate(SinglePlayerControllerPrefab);
                m_controller.AddEventHandler(SinglePlayerController.Event.BackPressed, _onBackPressed);
                m_controller.AddEventHandler(SinglePlayerController.Event.TrialsPressed, _onTrials);
                m_controller.AddEventHandler(SinglePlayerController.Event.PracticePressed, _onPractice);
            
                MainUI.Instance.PaperScroll.PushPage(m_controller);
            }
        }

        /// <summary>
        /// Back switches to ReturnState and pops the page, and this handler has no inactive-object
        /// guard.
        /// </summary>
        private void _onBackPressed(Controller obj)
        {
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true);
        }

        private void _onTrials(Controller obj)
        {
            ParentState.SwitchState(TrialSelectState);
        }

        private void _onPractice(Controller source)
        {
            ParentState.SwitchState(SetupPracticeModeState);
        }
    }
}
