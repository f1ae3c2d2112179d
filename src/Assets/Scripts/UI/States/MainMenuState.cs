/*
 * Runs the main menu. Each entry disconnects from Photon, builds the menu page once, shows or
 * hides the announcements button, pushes the page, flushes telemetry and starts a friends fetch
 * that keeps retrying on failure. While the menu is active it polls every frame for a logged error
 * to show. It also polls for the player profile, hands that profile to the page once per entry,
 * and sends a first-time user on to FirstTimeUserState. Online choices go through
 * ConnectToNetworkState with their target stored as its SuccessState; the other choices switch
 * directly.
 */
using I2.Loc;
using SSTP;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using ExitGames.Client.Photon;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace RALRENOR.GameStates
{
    public class MainMenuState : GameState
    {
        /// <summary>
        /// Static, so it is shared by every instance: set true on entry and false on exit.
        /// </summary>
        public static bool Active;
        public MainMenuController ControllerPrefab;
        public SinglePlayerController SinglePlayerControllerPrefab;

        public GameState CreateOrJoinRoomState;
        public GameState FindRoomToSpectateState;
        public GameState QuickMatchState;
        public GameState TutorialState;
        public GameState FirstTimeUserState;
        public GameState CodexState;
        public GameState SinglePlayerNavState;
        public GameState SettingsState;
        public GameState SocialState;
        public GameState AchievementsState;
        public GameState AnnouncementsState;
        public ConnectingToNetworkState ConnectToNetworkState;

        [Required]
        public ErrorState ErrorState;

        private MainMenuController m_controller;
        /// <summary>
        /// True once the current profile has been handed to the page. It is reset on exit, so each
        /// new entry sets the player data again.
        /// </summary>
        private bool m_playerDataSet;

        protected override void _onEnterState() {
            Active = true;

            // Disconnects on every entry, which is why the online buttons route through
            // ConnectToNetworkState.
            PhotonNetwork.Disconnect();

            if (m_controller == null) {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(MainMenuController.Event.QuickMatchPressed, _onQuickMatch);
                m_controller.AddEventHandler(MainMenuController.Event.ArenasPressed, _onArenas);
                m_controller.AddEventHandler(MainMenuController.Event.SinglePlayerPressed, _onSinglePlayer);
                m_controller.AddEventHandler(MainMenuController.Event.CodexPressed, _onCodex);
                m_controller.AddEventHandler(MainMenuController.Event.SocialPressed, _onSocial);
                m_controller.AddEventHandler(MainMenuController.Event.AchievementsPressed, _onAchievements);
                m_controller.AddEventHandler(MainMenuController.Event.AnnouncementsClicked, _onAnnouncements);
                // The quit handler captures the local player as it is when the page is first
                // built, not as it is when Back is clicked.
                Player p = Player.LocalPlayer;
                m_controller.AddEventHandler(MainMenuController.Event.BackClicked, (source) => {
                    p.ToggleQuitScreen();
                });
                m_controller.AddEventHandler(MainMenuController.Event.SettingsPressed, _onSettings);
            }

            // The button shows only when both the config and the profile exist and the config
            // reports an unseen announcement given the last one seen. If either is missing, the
            // button is hidden.
            if (PlayfabConfig.Config != null && PlayerProfile.CurrentPlayer != null && PlayfabConfig.Config.HasUnseenAnnouncement(PlayerProfile.CurrentPlayer.LastAnnouncementSeen)) {
                m_controller.ShowAnnouncementsButton();
            } else {
                m_controller.HideAnnouncementsButton();
            }

            MainUI.Instance.PaperScroll.PushPage(m_controller);
            Telemetry.Instance.DispatchEvents();

            FriendsManager.Instance.GetFriends(_onGetFriendsCallback, false, true);
        }

        private void _onGetFriendsCallback(bool state)  {
            // On failure the retry calls GetFriends with this same callback, so each failed
            // attempt schedules another retry until one succeeds.
            if (state == false) {
                PlayfabRetryer.Instance.Retry(() => { FriendsManager.Instance.GetFriends(_onGetFriendsCallback, false, true); });
            }
        }


        protected override void _onUpdateState(float delta)
        {
            // The flag is cleared before the switch, so each logged error causes one switch to the
            // error state.
            if (ErrorState.LogError) {
                ErrorState.LogError = false;
                ParentState.SwitchState(ErrorState);
            }
            // Runs every frame because the profile may still be null when the menu is entered.
            _setPlayerData();
        }

        private void _setPlayerData()
        {
            var playerObject = PlayerProfile.CurrentPlayer;

            if (!m_playerDataSet && playerObject != null) {
                m_controller.SetPlayerData(playerObject);
                m_playerDataSet = true;

                // A first-time user leaves the menu on the first frame the profile is available.
                if (playerObject.FirstTimeUser) {
                    _onFirstTimeUser(m_controller);
                }
            }
        }

        protected override void _onExitState()
        {
            Active = false;
            m_playerDataSet = false;
            Telemetry.Instance.DispatchEvents();
        }

        /// <summary>
        /// SuccessState must be set before the switch so the connecting state knows where to go
        /// once it connects; quick match, arenas and social differ only in that target.
        /// </summary>
        private void _onQuickMatch(Controller source) {
            ConnectToNetworkState.SuccessState = QuickMatchState;
            ParentState.SwitchState(ConnectToNetworkState);
        }

        private void _onArenas(Controller source) {
            ConnectToNetworkState.SuccessState = CreateOrJoinRoomState;
            ParentState.SwitchState(ConnectToNetworkState);
        }

        private void _onSocial(Controller source) {
            ConnectToNetworkState.SuccessState = SocialState;
            ParentState.SwitchState(ConnectToNetworkState);
        }

        private void _onSettings(Controller source) {
            ParentState.SwitchState(SettingsState);
        }

        private void _onSinglePlayer(Controller source) {
            ParentState.SwitchState(SinglePlayerNavState);
        }

        private void _onFirstTimeUser(Controller source) {
            ParentState.SwitchState(FirstTimeUserState);
        }

        private void _onCodex(Controller source) {
            ParentState.SwitchState(CodexState);
        }

        private void _onAchievements(Controller source) {
            ParentState.SwitchState(AchievementsState);
        }

        private void _onAnnouncements(Controller source) {
            ParentState.SwitchState(AnnouncementsState);
        }
    }
}
