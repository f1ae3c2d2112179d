/*
 * Friends page that creates a paged viewport of friend rows inside FriendListContainer and relays
 * its back and refresh buttons as events. Viewport polling is switched off in OnPush, and switched
 * back on with a refresh in OnPop. Init must run before OnPush, OnPop, Refresh or a refresh click,
 * because these all use the viewport that Init creates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class FriendsListController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
            RefreshPressed,
        }
        
        public Button BackButton;
        public Button RefreshButton;
        public GameObject FriendListViewportControllerPrefab;
        public GameObject FriendInfoPrefab;
        public RectTransform FriendListContainer;

        FriendsListViewportController m_friendsListViewportController;
        PaperScroll m_myScroll;

        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }
            if (RefreshButton != null)
            {
                RefreshButton.onClick.AddListener(_onRefreshListClicked);
            }
        }

        /// <summary>
        /// The Odin Button attribute exposes Init as a button in the inspector.
        /// </summary>
        [Sirenix.OdinInspector.Button]
        public void Init(PaperScroll scroll, Action<SSTP.SSTPFriend> friendClickedHandler)
        {
            m_myScroll = scroll;
            // Each call instantiates a new viewport. Calling Init twice leaves the first viewport
            // in the container, and only the second is controlled afterward.
            m_friendsListViewportController = Instantiate(FriendListViewportControllerPrefab, FriendListContainer.transform).GetComponent<FriendsListViewportController>();
            m_friendsListViewportController.Init(m_myScroll, friendClickedHandler);

            m_friendsListViewportController.Show();
        }

        public override void OnPop()
        {
            m_friendsListViewportController.PollForFriends(true);
            Refresh();
        }
        public override void OnPush()
        {
            m_friendsListViewportController.PollForFriends(false);
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int) evt, handler);
        }
        
        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent((int) Event.BackButtonPressed);
        }

        void _onRefreshListClicked()
        {
            // Subscribers are notified before the viewport is marked for refresh.
            _triggerHandlerIfPresent((int) Event.RefreshPressed);
            m_friendsListViewportController.Refresh();
        }

        public void Refresh()
        {
            m_friendsListViewportController.Refresh();
        }
    }
}
