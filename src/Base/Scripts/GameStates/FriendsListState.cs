/*
 * Shows the friends list page and keeps it current by asking FriendsManager for friends every
 * FriendRefreshTime seconds, retrying through PlayfabRetryer when a request fails. The page
 * controller is created on first entry and then reused; it is pushed onto the paper scroll on each
 * entry and popped on back. The back button returns to the arena-join state or to ReturnState,
 * depending on a static flag that callers set before entering.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using SSTP;

namespace RALRENOR.GameStates
{
    public class FriendsListState : GameState
    {
        public FriendsListController ControllerPrefab;
        public ErrorMenuController ErrorScreen;

        public float FriendRefreshTime = 10f;

        public GameState ReturnState;
        public JoinRoomState JoinRoomState;

        private FriendsListController m_controller;
        private float m_refreshFriendsTimer = 0;
        private bool m_busyMakingPlayfabRequest = false;
        private bool m_cameFromArenaList = false;

        public static bool CameFromArenaList { get; set; }

        protected override void _onEnterState()
        {
            // The flag is copied and cleared at once, so it applies to this entry only; later
            // entries fall back to ReturnState unless it is set again.
            m_cameFromArenaList = CameFromArenaList;
            CameFromArenaList = false;

            if (m_controller == null)
            {
                m_controller = Instantiate<FriendsListController>(ControllerPrefab);
                m_controller.Init(MainUI.Instance.PaperScroll, _onFriendClicked);
                m_controller.AddEventHandler(FriendsListController.Event.BackButtonPressed, _onBackButtonPressed);
                
            }

            base._onEnterState();
            MainUI.Instance.PaperScroll.PushPage(m_controller);
            
        }

        protected override void _onExitState()
        {
            m_cameFromArenaList = false;
            CameFromArenaList = false;
            base._onExitState();
        }

        protected override void _onUpdateState(float delta)
        {
            m_refreshFriendsTimer += Time.deltaTime;

            // The timer is not reset on entry, so with the default of 10 a request goes out once
            // more than 10 seconds have built up across visits.
            if (m_refreshFriendsTimer > FriendRefreshTime)
            {
                m_refreshFriendsTimer = 0;
                FriendsManager.Instance.GetFriends(_onGetFriendsCallback, includeFaceBook: false, includeSteam: true);
            }
        }

        void _onGetFriendsCallback(bool state)
        {
            if (state == false)
            {
                // Restarting the timer puts the next periodic request a full interval after the
                // failure, on top of the retry.
                m_refreshFriendsTimer = 0;
                PlayfabRetryer.Instance.Retry(() => FriendsManager.Instance.GetFriends(_onGetFriendsCallback, includeFaceBook: false, includeSteam: true));
            }
            else
            {
                _onlineFriendsUpdated();
            }
        }

        void _onlineFriendsUpdated()
        {
            m_controller.Refresh();
        }

        private void _onBackButtonPressed(Controller source)
        {
            // The handler stays registered on the reused controller, so presses that arrive while
            // this state is inactive are ignored.
            if (gameObject.activeInHierarchy == false)
                return;

            if (m_cameFromArenaList)
            {
                ParentState.SwitchState(JoinRoomState);
            }
            else
            {
                ParentState.SwitchState(ReturnState);
            }
            MainUI.Instance.PaperScroll.PopPage(true, null);
        }

        private void _onFriendClicked(SSTPFriend friend)
        {
            Instantiate<PlayerArenaProfileController>(ControllerManager.Instance.Controllers.PlayerArenaProfileController).Init(friend, MainUI.Instance.PaperScroll, this.ParentState);
        }
    }
}
