/*
 * Shows the social menu and turns clicks on its back, friends-list and leaderboard buttons into
 * Event values, which go to handlers registered through AddEventHandler. Each button is wired only
 * when it is assigned, and the leaderboard button is disabled after it is wired.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.Net;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class SocialScreenController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
            FriendsListPressed,
            LeaderboardPressed,
        }

        public Button BackButton;
        public Button FriendsListButton;
        public Button LeaderboardButton;

        override public void Awake()
        {
            base.Awake();

            if ( BackButton != null )
            {
                BackButton.onClick.AddListener( OnBackPressed );
            }

            if ( FriendsListButton != null )
            {
                FriendsListButton.onClick.AddListener( _onFriendsListClicked );
            }

            if ( LeaderboardButton != null )
            {
                LeaderboardButton.onClick.AddListener( _onLeaderboardClicked );
            }

            // hack leaderboard off since it isn't supported at the moment
            UIUtil.DisableSelectable( LeaderboardButton );
        }

        /// <summary>
        /// Handlers are keyed by the enum's int value, the same cast the trigger methods use, so
        /// adding and raising always agree on the key.
        /// </summary>
        public void AddEventHandler( Event evt, Action<Controller> handler )
        {
            _addEventHandler( (int)evt, handler );
        }

        /// <summary>
        /// Being an override, this can be reached by callers of the base Controller as well as by
        /// BackButton, and both paths raise BackButtonPressed.
        /// </summary>
        override public void OnBackPressed()
        {
            _triggerHandlerIfPresent( (int)Event.BackButtonPressed );
        }

        private void _onFriendsListClicked()
        {
            _triggerHandlerIfPresent( (int)Event.FriendsListPressed );
        }

        private void _onLeaderboardClicked()
        {
            _triggerHandlerIfPresent( (int)Event.LeaderboardPressed );
        }
    }
}
