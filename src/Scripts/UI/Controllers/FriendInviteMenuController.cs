/*
 * Confirmation page for undoing a friend relation: unfriending, cancelling a sent invite, or
 * declining a received one. Init stores the scroll, the profile controller and the mode, sets the
 * title and message for that mode, and pushes the page onto the scroll. Yes calls the matching
 * confirm method on the profile controller and then closes. No and Back close without acting.
 * Closing sets AutoDestroy and pops the page from the scroll.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SSTP;

namespace RALRENOR.UI.Controllers
{
    public class FriendInviteMenuController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
            NoButtonPressed,
            YesButtonPressed
        }

        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI MessageText;
        public Button BackButton;
        public Button NoButton;
        public Button YesButton;

        SSTPFriend.FriendStatus m_mode;
        PlayerArenaProfileController m_profileController;
        PaperScroll m_myScroll;

        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }
            if (NoButton != null)
            {
                NoButton.onClick.AddListener(OnBackPressed);
            }
            if (YesButton != null)
            {
                YesButton.onClick.AddListener(_yesPressed);
            }
        }

        /// <summary>
        /// The default Strangers mode matches no case in either switch, so the texts keep their
        /// prefab values and Yes only closes the page.
        /// </summary>
        public void Init(PaperScroll scroll, PlayerArenaProfileController profileController, SSTPFriend.FriendStatus mode = SSTPFriend.FriendStatus.Strangers)
        {
            m_myScroll = scroll;
            m_mode = mode;
            m_profileController = profileController;
            _refreshScreen();
            m_myScroll.PushPage(this);
        }

        private void _refreshScreen()
        {
            switch (m_mode)
            {
                case SSTPFriend.FriendStatus.RALRENORFriends:
                    TitleText.SetLocTerm("MNU_FriendUnfriend");
                    MessageText.SetLocTerm("MNU_FriendUnfriendMessage");
                    break;
                case SSTPFriend.FriendStatus.InviteSent:
                    TitleText.SetLocTerm("MNU_FriendCancelInvite");
                    MessageText.SetLocTerm("MNU_FriendCancelInviteMessage");
                    break;
                case SSTPFriend.FriendStatus.InviteRequested:
                    TitleText.SetLocTerm("MNU_FriendDeclineInvite");
                    MessageText.SetLocTerm("MNU_FriendDeclineInviteMessage");
                    break;
            }
        }

        public override void OnBackPressed()
        {
            _close();
        }

        private void _close()
        {
            // Returns without popping while _isChangingPages is true, so a press during a page
            // transition leaves the page in place.
            if (_isChangingPages()) return;
            AutoDestroy = true;
            m_myScroll.PopPage();
        }

        private void _yesPressed()
        {
            switch (m_mode)
            {
                case SSTPFriend.FriendStatus.RALRENORFriends:
                    m_profileController.OnUnFriendConfirm();
                    break;
                case SSTPFriend.FriendStatus.InviteSent:
                    m_profileController.OnCancelConfirm();
                    break;
                case SSTPFriend.FriendStatus.InviteRequested:
                    m_profileController.OnDeclineConfirm();
                    break;
            }
            // The confirm call has already run at this point, so if a page change is under way the
            // action still happens while the page stays open.
            _close();
        }
    }
}
