/*
 * Shows the social screen page on the paper scroll and routes its buttons. Back returns to the
 * main menu and pops the page, while the friends list goes through the network connection state
 * first.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class SocialState : GameState
    {
        public SocialScreenController ControllerPrefab;
        public ErrorMenuController ErrorScreen;

        public GameState FriendsListState;
        public MainMenuState MainMenuState;

        private SocialScreenController m_controller;

        protected override void _onEnterState()
        {
            if (m_controller == null)
            {
                m_controller = Instantiate<SocialScreenController>(ControllerPrefab);
                // The controller is created and its handlers registered only once, so later
                // entries just push the same page again.
                m_controller.AddEventHandler(SocialScreenController.Event.BackButtonPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(SocialScreenController.Event.FriendsListPressed, _onFriendsListChosen);
                m_controller.AddEventHandler(SocialScreenController.Event.LeaderboardPressed, _onLeaderboardChosen);
            }

            base._onEnterState();

            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        private void _onBackButtonPressed(Controller source)
        {
            if (gameObject.activeInHierarchy == false)
                return;

            ParentState.SwitchState(MainMenuState);
            MainUI.Instance.PaperScroll.PopPage(true, null);
        }

        private void _onFriendsListChosen(Controller source)
        {
            // This rewrites the shared connection state's success target so that, once connected,
            // it leads to the friends list; the value stays set for later uses of that state.
            MainMenuState.ConnectToNetworkState.SuccessState = FriendsListState;
            ParentState.SwitchState(MainMenuState.ConnectToNetworkState);
        }

        private void _onLeaderboardChosen(Controller source)
        {
        }
    }
}
