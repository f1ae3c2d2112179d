/*
 * Fills one row of the friends list for a given friend, showing a display name and a status line
 * chosen by the friendship relation. For confirmed friends on any platform, the status is fetched
 * from FriendsManager and arrives later through a success or error callback. The reply is parsed
 * into a FriendStatus, whose activity picks a localized term. In an arena, the row also compares
 * stat versions to choose a normal or error text color. The row points the new-friend and
 * invite-sent notifications at this friend's PlayFab ID when relevant, and a click on the row
 * raises PlayerButtonPressed.
 */
using SSTP;
using PlayFab;
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class FriendInfoController : InfoController
    {
        public enum Event
        {
            PlayerButtonPressed,
        }
        
        public SSTPFriend Friend { get; set; }
        
        public Button PlayerButton;
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI PlayerStatus;
        public Image PlayerPlatform;
        public NewFriendNotification NewFriendNotification;
        public InviteSentNotification InviteSentNotification;
        public UIColorPalette ColorPalette;
        PaperScroll m_myScroll;

        public override void Awake()
        {
            base.Awake();

            if (PlayerButton != null)
                PlayerButton.onClick.AddListener(_onPlayerClicked);
        }

        public void Init(SSTPFriend friend, PaperScroll scroll)
        {
            m_myScroll = scroll;
            Friend = friend;

            // An empty or missing display name shows the localized MNU_NameUnknown text instead.
            PlayerName.text = friend.PlayfabFriend.TitleDisplayName.IsNullOrEmpty() ? LocalizationManager.GetTranslation("MNU_NameUnknown") : friend.PlayfabFriend.TitleDisplayName;

            _setStatus();
        }

        private void _setStatus()
        {
            // Fallback term, kept for Strangers and for any status the switch does not list.
            string message = "MNU_FriendsStatusUnavailable";
            // Each branch sets both notification IDs, so a row reused for another friend clears an
            // ID left from before. Only InviteSent and InviteRequested give one of them a value.
            switch (Friend.GetStatus())
            {
                case SSTPFriend.FriendStatus.Strangers:
                    NewFriendNotification.PlayFabID = null;
                    InviteSentNotification.PlayFabID = null;
                    break;
                // The friend cases return without writing a term because the status callback
                // writes it later. Until the reply arrives, the row keeps whatever status text it
                // showed before.
                case SSTPFriend.FriendStatus.SteamFriends:
                    _getUpdatedStatus();
                    NewFriendNotification.PlayFabID = null;
                    InviteSentNotification.PlayFabID = null;
                    return;
                case SSTPFriend.FriendStatus.RALRENORFriends:
                    _getUpdatedStatus();
                    NewFriendNotification.PlayFabID = null;
                    InviteSentNotification.PlayFabID = null;
                    return;
                case SSTPFriend.FriendStatus.InviteSent:
                    message = "MNU_FriendsStatusInviteSent";
                    NewFriendNotification.PlayFabID = null;
                    InviteSentNotification.PlayFabID = Friend.PlayfabFriend.FriendPlayFabId;
                    break;
                case SSTPFriend.FriendStatus.InviteRequested:
                    message = "MNU_FriendsStatusInviteReceived";
                    NewFriendNotification.PlayFabID = Friend.PlayfabFriend.FriendPlayFabId;
                    InviteSentNotification.PlayFabID = null;
                    break;
                case SSTPFriend.FriendStatus.OculusFriends:
                    _getUpdatedStatus();
                    NewFriendNotification.PlayFabID = null;
                    InviteSentNotification.PlayFabID = null;
                    return;
            }
            PlayerStatus.SetLocTerm(message);
        }

        private void _setOnlineStatus(FriendStatus status)
        {
            if (PlayerStatus == null)
                return;

            string message = "MNU_FriendsStatusUnavailable";
            // Status arrives as a string and is matched against enum names: for example, "InArena"
            // equals eStatus.InArena.ToString().
            if (status.Status == FriendStatus.eStatus.InRealm.ToString())
            {
                PlayerStatus.SetLocTerm("MNU_FriendsStatusRealm");
            }
            else if (status.Status == FriendStatus.eStatus.InSinglePlayerPractice.ToString())
            {
                PlayerStatus.SetLocTerm("MNU_FriendsStatusPractice");
            }
            else if (status.Status == FriendStatus.eStatus.InTrials.ToString())
            {
                PlayerStatus.SetLocTerm("MNU_FriendsStatusTrials");
            }
            else if (status.Status == FriendStatus.eStatus.InArena.ToString())
            {
                PlayerStatus.SetLocTerm("MNU_FriendsStatusInArena");
                PlayerStatus.SetLocParam("ARENA_NAME", status.RoomName);
                // Only the arena case touches colors, so the other statuses keep whatever text
                // color the row last had.
                _checkStatVersion(status);
            }
            else {
                PlayerStatus.SetLocTerm(message);
            }
        }

        private void _getUpdatedStatus()
        {
            FriendsManager.Instance.GetStatus(Friend.PlayfabFriend.FriendPlayFabId, _onGetStatusSuccess, _onGetStatusError);
        }

        private void _checkStatVersion(FriendStatus status)
        {
            // A missing SV counts as compatible. The error color is used only when SV is present
            // and differs from the active stat version.
            if (status.SV != null && status.SV != GoogleSheetDatabase.ActiveStatVersion)
                ToggleErrorColors();
            else
                ToggleOkColors();
        }

        public void _onGetStatusSuccess(CloudScriptFriendResponse response)
        {            
            // When response.data is null, an empty FriendStatus is passed on unparsed.
            var FriendStatus = new FriendStatus();
            if (response.data != null)
            {
                JsonUtil.Deserialize(response.data.ToString(), ref FriendStatus);
                FriendStatus.ValidateTimeStamp();
            }

            _setOnlineStatus(FriendStatus);
        }
        public void _onGetStatusError(PlayFabError error)
        {
            // On failure, a default FriendStatus is shown the same way as an empty reply.
            _setOnlineStatus(new FriendStatus());
        }

        public void ToggleOkColors()
        {
            Color scrollBlack;
            // The normal color is taken from the palette by looking up Color.black, not by using
            // the raw constant.
            scrollBlack = ColorPalette.FindClosest(Color.black);

            _setColors(scrollBlack);
        }

        public void ToggleErrorColors()
        {
            Color scrollRed;
            scrollRed = ColorPalette.FindClosest(Color.red);

            _setColors(scrollRed);
        }

        /// <summary>
        /// Despite the parameter name, this applies whichever color it is given, whether derived
        /// from black or from red.
        /// </summary>
        private void _setColors(Color scrollRed)
        {
            PlayerStatus.color = scrollRed;
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int) evt, handler);
        }

        void _onPlayerClicked()
        {
            _triggerHandlerIfPresent((int) Event.PlayerButtonPressed);
        }
    }
}
