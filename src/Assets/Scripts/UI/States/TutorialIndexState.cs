/*
 * Lists the tutorial sections. Each section button stores a fixed index on TutorialState and then
 * switches to that state, while Back returns to ReturnState and pops the page.
 */
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class TutorialIndexState : GameState
    {
        public TutorialIndexController ControllerPrefab;
        public TutorialState TutorialState;
        public GameState ReturnState;

        /// <summary>
        /// Indices passed to TutorialState.SetTutorialIndex. By value they run introduction 0,
        /// prepare for war 1, war 2, spectating 3, which is not the order they are declared in.
        /// </summary>
        private const int INTRODUCTION = 0;
        private const int WAR = 2;
        private const int PREPARE_FOR_WAR = 1;
        private const int SPECTATING = 3;

        private TutorialIndexController m_controller;

        protected override void _onEnterState()
        {
            if (m_controller == null) {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(TutorialIndexController.Event.BackButtonPressed, _onBackButtonPressed);
                // Each lambda binds its own constant, so one handler serves all four section
                // buttons.
                m_controller.AddEventHandler(TutorialIndexController.Event.WarPressed, (source => _onSelectedIndex(source, WAR)));
                m_controller.AddEventHandler(TutorialIndexController.Event.PrepareForWarPressed, (source => _onSelectedIndex(source, PREPARE_FOR_WAR)));
                m_controller.AddEventHandler(TutorialIndexController.Event.IntroductionPressed, (source => _onSelectedIndex(source, INTRODUCTION)));
                m_controller.AddEventHandler(TutorialIndexController.Event.SpectatingPressed, (source => _onSelectedIndex(source, SPECTATING)));
            }
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        protected override void _onUpdateState(float delta)
        {
        }

        private void _onBackButtonPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true);
        }

        private void _onSelectedIndex(Controller source, int index)
        {
            // The index is set before the switch, so TutorialState already holds it when the
            // switch happens.
            TutorialState.SetTutorialIndex(index);
            ParentState.SwitchState(TutorialState);
        }
    }
}
