/*
 * Builds the practice-match page once and titles it with the localized practice name on each
 * entry. On Create it starts an offline room through the parent InRealmState, using the map,
 * opponent faction and difficulty chosen on the page.
 */
using I2.Loc;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using GameModes = RALRENOR.GameModes;

namespace RALRENOR.GameStates
{
    /// <summary>
    /// Handles the settings page for creating a practice match.
    /// </summary>
    public class SetupPracticeModeState : GameState
    {
        public SetupPracticeModeController ControllerPrefab;
        public GameState ReturnState;

        private string m_roomName;

        private SetupPracticeModeController m_controller;

        protected override void _onEnterState()
        {
            // The localized name is read again on each entry, so a language change shows the next
            // time the page opens.
            m_roomName = ScriptLocalization.MNU_Practice;
            if (m_controller == null) {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(SetupPracticeModeController.Event.BackButtonPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(SetupPracticeModeController.Event.CreateRoomPressed, _onCreateRoomActionInvoked);
            }

            MainUI.Instance.PaperScroll.PushPage(m_controller);
            // The header is set after the page is pushed, on every entry.
            m_controller.SetHeader(m_roomName);
        }

        protected override void _onExitState()
        {
        }

        private void _onCreateRoomActionInvoked(Controller source)
        {
            // Offline mode is turned on before the inactive-object guard, so it is set even when
            // the press is then ignored.
            PhotonNetwork.offlineMode = true;

            if (!gameObject.activeInHierarchy) {
                return;
            }

            var opts = new RoomCreationOptions(m_roomName, m_controller.SelectedMapFaction);
            var match = new GameModes.PracticeMatchSettings(m_controller.OpponentFaction, m_controller.Difficulty);
            // The room takes the localized practice name and is entered only when the parent is an
            // InRealmState; the last flag passed here is true, while the join and trial paths pass
            // false.
            InRealmState irs = ParentState as InRealmState;
            if (irs != null) {
                irs.SwitchToActiveRoomState(new Room(opts), match, false, false, false, true);
            }
        }

        private void _onBackButtonPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true);
        }
    }
}
