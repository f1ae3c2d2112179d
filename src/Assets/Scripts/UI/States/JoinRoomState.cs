/*
 * Drives the arena list screen where a player picks an online room to join. On entry it builds the
 * join-room page once, joins a SQL lobby named by BootstrapMainUI.DefaultLobbyName, and lets
 * RoomListState poll and diff the room list before pushing the page. The add, remove and refresh
 * hooks inherited from RoomListState forward each room change to the page. Buttons lead to room
 * creation, the friends list or back. Choosing a room either pushes a stat-version error page or
 * asks the parent InRealmState to enter that room.
 */
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using GameModes = RALRENOR.GameModes;

namespace RALRENOR.GameStates
{
    public class JoinRoomState : RoomListState
    {
        public JoinRoomController ControllerPrefab;
        public ErrorMenuController ErrorScreen;

        public GameState CreateRoomState;
        public GameState ReturnState;
        public FriendsListState FriendsListState;

        private JoinRoomController m_controller;
        /// <summary>
        /// A refresh press counts only when at least this many seconds have passed since the last
        /// refresh.
        /// </summary>
        private const float MIN_TIME_BETWEEN_REFRESHES = 2.0f;
        private float m_timeSinceLastRefresh = MIN_TIME_BETWEEN_REFRESHES;

        protected override void _onEnterState()
        {
            if (m_controller == null) {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(JoinRoomController.Event.BackButtonPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(JoinRoomController.Event.CreateRoomPressed, _onCreateRoomPressed);
                m_controller.AddEventHandler(JoinRoomController.Event.RefreshButtonPressed, _onRefreshButtonPressed);
                m_controller.AddEventHandler(JoinRoomController.Event.SortArenaNames, _onSortArenaNamesPressed);
                m_controller.AddEventHandler(JoinRoomController.Event.SortNumPlayers, _onSortNumPlayersPressed);
                m_controller.AddEventHandler(JoinRoomController.Event.FindFriendButtonPressed, _onFindFriendsPressed);
                m_controller.SetRoomActionInvokedHandler(_onJoinRoomPressed);
            }

            // Entry restarts the cooldown from zero. For example, a refresh press 1.5 seconds
            // after entering does nothing, while one at 2.1 seconds reloads and resorts the list
            // and resets the clock.
            m_timeSinceLastRefresh = 0.0f;
            string lobbyName = BootstrapMainUI.DefaultLobbyName;
            DebugCommands.LastUsedLobby = lobbyName;
            PhotonNetwork.JoinLobby(new TypedLobby(lobbyName, LobbyType.SqlLobby));
            // base._onEnterState sets RoomListState's poll timer to 0.5 seconds and marks it as
            // waiting on rooms, so the first timed list update comes shortly after entry.
            base._onEnterState();

            MainUI.Instance.PaperScroll.PushPage(m_controller);

            m_controller.SortRoomList();
        }

        /// <summary>
        /// Pulls the room list immediately instead of waiting for the next timed poll.
        /// </summary>
        public void OnJoinedLobby()
        {
            _updateRoomList();
        }

        protected override void _onUpdateState(float delta)
        {
            base._onUpdateState(delta);

            m_timeSinceLastRefresh += Time.deltaTime;

            // Backspace acts as the Back button; null is passed as the source because the handler
            // never reads it.
            if (Input.GetKeyDown(KeyCode.Backspace)) {
                _onBackButtonPressed(null);
            }
        }

        protected override void _onExitState()
        {
        }

        private void _onCreateRoomPressed(Controller source)
        {
            // Each button handler here ignores presses while this state's object is inactive in
            // the hierarchy.
            if (!gameObject.activeInHierarchy) {
                return;
            }
            ParentState.SwitchState(CreateRoomState);
        }

        private void _onBackButtonPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }
            ParentState.SwitchState(ReturnState);
            // Leaves the state and pops the page pushed on entry.
            MainUI.Instance.PaperScroll.PopPage(true);
        }

        private void _onRefreshButtonPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            if (m_timeSinceLastRefresh >= MIN_TIME_BETWEEN_REFRESHES) {
                _updateRoomList();
                m_timeSinceLastRefresh = 0.0f;
                m_controller.SortRoomList();
            }
        }

        private void _onSortArenaNamesPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            m_controller.FlipArenaSortRoomList();
        }

        private void _onSortNumPlayersPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            m_controller.FlipNumPlayersSortRoomList();
        }

        private void _onFindFriendsPressed(Controller source)
        {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            // Marks the friends list as opened from the arena list before switching to it.
            FriendsListState.CameFromArenaList = true;
            ParentState.SwitchState(FriendsListState);
        }

        private void _onJoinRoomPressed(Room room)
        {
            // A room whose stat version differs from the active one can be joined only if the user
            // allows mismatched stats. Otherwise an error page is pushed on top, and its Back
            // button only pops that page, so this state and its list stay in place. This check
            // runs before the inactive-object guard.
            if (room.StatVersion != GoogleSheetDatabase.ActiveStatVersion && !UserInfo.Current.AllowMismatchedStats) {
                ErrorMenuController error = Instantiate(ErrorScreen);
                error.SetTitleLocTerm("MNU_Error");
                error.SetMessageLocTerm("MNU_StatVersionError");
                error.AddEventHandler(ErrorMenuController.Event.BackButtonPressed, (controller) => {
                    MainUI.Instance.PaperScroll.PopPage(true);
                });

                MainUI.Instance.PaperScroll.PushPage(error);
                return;
            }

            if (!gameObject.activeInHierarchy) {
                return;
            }
            // Joining needs the parent to be an InRealmState; with any other parent the press does
            // nothing. The room is entered with fixed VersusMatchSettings arguments and the flags
            // shown.
            InRealmState irs = ParentState as InRealmState;
            if (irs != null) {
                irs.SwitchToActiveRoomState(room, new GameModes.VersusMatchSettings(0.5f, Faction.Human, false), true, false, false, false);
            }
        }

        /// <summary>
        /// These three hooks pass RoomListState's diff results on to the page, which keeps the
        /// displayed rows.
        /// </summary>
        protected override void _refreshRoomInfo(Room room)
        {
            m_controller.RefreshRoom(room);
        }

        protected override void _onRemoveRoom(Room room)
        {
            m_controller.RemoveRoom(room);
        }

        protected override void _onAddRoom(Room room)
        {
            m_controller.AddRoom(room);
        }
    }
}
