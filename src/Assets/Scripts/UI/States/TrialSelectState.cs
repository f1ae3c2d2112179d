/*
 * Shows the trial list and starts a chosen trial offline. The trial is stored on the trials
 * singleton, and match settings and a room named "trials" are built from the trial's latest match
 * data. The parent InRealmState is then asked to enter that room. Backspace and the Back button
 * both return to ReturnState.
 */
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates
{
    public class TrialSelectState : GameState
    {
        public TrialSelectController ControllerPrefab;
        public GameState ReturnState;

        private const string TRIALS_ROOM_NAME = "trials";

        private TrialSelectController m_controller;

        protected override void _onEnterState()
        {
            if (m_controller == null) {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(TrialSelectController.Event.BackButtonPressed, _onBackButtonPressed);
                m_controller.SetTrialActionInvokedHandler(_onPlayTrialPressed);
            }

            // The GameState base entry runs after the first-time setup and before the page is
            // pushed.
            base._onEnterState();

            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        protected override void _onUpdateState(float delta)
        {
            base._onUpdateState(delta);

            if (Input.GetKeyDown(KeyCode.Backspace)) {
                _onBackButtonPressed(null);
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

        private void _onPlayTrialPressed(TrialInstance trial)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }
            // Offline mode is set before the parent check, so it is on even if the parent is not
            // an InRealmState.
            PhotonNetwork.offlineMode = true;
            InRealmState irs = ParentState as InRealmState;
            if (irs != null) {
                // CurrentTrial is stored before the room switch, so it is in place when the switch
                // runs.
                TheTrialsInstance.Instance.CurrentTrial = trial;
                var data = trial.LatestMatchData;
                var settings = new TheTrialsMatchSettings(data);
                var opts = new RoomCreationOptions(TRIALS_ROOM_NAME, data.Map);
                irs.SwitchToActiveRoomState(new Room(opts), settings, false, false, false, false);
            }
        }
    }
}
