/*
 * Polls FriendsManager for the friend list every FriendRefreshTime seconds. Polling pauses between
 * OnPush and OnPop. A failed fetch is handed to PlayfabRetryer with an action that repeats the
 * same request.
 */
using UnityEngine;
using SSTP;
using System;
using PlayFab;

namespace RALRENOR.UI.Controllers
{
    public class FriendUpdateController : Controller
    {
        public float FriendRefreshTime = 10f;
        protected float m_refreshFriendsTimer = 0f;
        protected bool m_pollForFriends = true;

        /// <summary>
        /// Requests the list once at start. Unlike the other controllers, this Awake does not call
        /// base.Awake.
        /// </summary>
        public override void Awake()
        {
            FriendsManager.Instance.GetFriends(_onGetFriendsCallback, false, true);
        }

        public override void Update()
        {
            m_refreshFriendsTimer += Time.deltaTime;
            // The timer keeps growing while polling is paused. A fetch therefore happens on the
            // first frame after OnPop once more than FriendRefreshTime has passed, e.g. past 10
            // seconds with the default.
            if (m_refreshFriendsTimer > FriendRefreshTime && m_pollForFriends)
            {
                m_refreshFriendsTimer = 0f;
                FriendsManager.Instance.GetFriends(_onGetFriendsCallback, false, true);
            }
        }

        protected virtual void _onGetFriendsCallback(bool state) {
            if (!state)
            {
                Action action = () => { FriendsManager.Instance.GetFriends(_onGetFriendsCallback, false, true); };
                PlayfabRetryer.Instance.Retry(action);
            }
        }

        public override void OnPush()
        {
            m_pollForFriends = false;
        }
        public override void OnPop()
        {
            m_pollForFriends = true;
        }
    }
}
