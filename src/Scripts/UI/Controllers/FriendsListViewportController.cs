/*
 * Paged list of friend rows drawn from FriendsManager.Instance.FriendList, read on every page view
 * rather than copied. Refresh only sets m_dirty for the base class. Base Update runs only while
 * polling is enabled, so a refresh requested while polling is off waits until
 * PollForFriends(true). Rows are created up to ItemsPerPage and reused across pages, and each row
 * forwards its click to the handler given in Init.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class FriendsListViewportController : PagedListController
    {
        public RectTransform ContentContainer;
        PaperScroll m_myScroll;
        Action<SSTP.SSTPFriend> m_friendClickedHandler;

        bool m_pollForFriends = true;

        /// <summary>
        /// Reads the shared list live, so the count follows FriendsManager's updates.
        /// </summary>
        public override int NumItems
        {
            get { return SSTP.FriendsManager.Instance.FriendList.Count; }
        }

        public void PollForFriends(bool poll)
        {
            m_pollForFriends = poll;
        }

        public void Init(PaperScroll scroll, Action<SSTP.SSTPFriend> friendClickedHandler)
        {
            m_myScroll = scroll;
            SetPlayerActionInvokedHandler(friendClickedHandler);
        }

        public void Refresh()
        {
            m_dirty = true;
        }

        public override void Update()
        {
            if (m_pollForFriends)
                base.Update();
        }

        protected override void _updateItemsPerPage()
        {
            // Starts from the existing count, so rows are added only when ItemsPerPage grows. This
            // method never removes rows.
            for (int i = m_infoControllers.Count; i < ItemsPerPage; i++)
            {
                FriendInfoController infoController = Instantiate(InfoPrefab, ContentContainer).GetComponent<FriendInfoController>();
                infoController.AddEventHandler(FriendInfoController.Event.PlayerButtonPressed, _onPlayerClicked);
                m_infoControllers.Add(infoController);
            }
        }

        void _setFriendInfoController(SSTP.SSTPFriend friend, InfoController infoController)
        {
            (infoController as FriendInfoController).Init(friend, m_myScroll);
            (infoController as FriendInfoController).Show();
        }

        protected override void _viewPage(int pageIdx)
        {
            _setPageCount(pageIdx);
            for (int i = 0; i < m_infoControllers.Count; ++i)
            {
                // With 5 items per page, row 3 on page 2 shows friend 2*5+3 = 13. Rows past the
                // friend count, or past ItemsPerPage if more rows exist, are hidden.
                int friendIdx = pageIdx * ItemsPerPage + i;
                InfoController infoController = m_infoControllers[i];
                //if there is a friend in our list, fill in the info container with the results
                if (friendIdx < SSTP.FriendsManager.Instance.FriendList.Count && i < ItemsPerPage)
                {
                    SSTP.SSTPFriend friend = SSTP.FriendsManager.Instance.FriendList[friendIdx];
                    _setFriendInfoController(friend, infoController);
                }
                else
                {
                    infoController.Hide();
                }
            }
            ScrollbarIncrementer.CurrentNumElements = _getListCount(SSTP.FriendsManager.Instance.FriendList.Count);
            ScrollbarIncrementer.SetupStep();
        }

        void _onPlayerClicked(Controller source)
        {
            // The row's Friend is read at click time, so a reused row reports the friend it was
            // last given.
            SSTP.SSTPFriend friend = (source as FriendInfoController).Friend;
            m_friendClickedHandler.Invoke(friend);
        }

        public void SetPlayerActionInvokedHandler(Action<SSTP.SSTPFriend> handler)
        {
            m_friendClickedHandler = handler;
        }
    }
}
