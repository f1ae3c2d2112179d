/*
 * Shows one player row: the god's name, a mute icon that also mutes the player's speaker
 * highlighter, and the friend state passed to UpdateWithFriendData as a friend icon or invite
 * notifications. The mute button toggles mute and then raises MuteButtonPressed to subscribers.
 * The player button opens an arena profile for the god, using the scroll given to Init.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class PlayerInfoController : Controller
	{
		public enum Event
		{
			MuteButtonPressed,
			PlayerButtonPressed
		}

		public TMPro.TextMeshProUGUI PlayerNameTextField;
		public Button MuteButton;
		public Button PlayerButton;
		public Image MuteOn;
		public Image FriendIcon;
		public NewFriendNotification NewFriendNotification;
		public InviteSentNotification InviteSentNotification;

		public God God { get; private set; }
		private PaperScroll m_myScroll;
		public override void Awake()
		{
			base.Awake();
			if (MuteButton != null)
			{
				MuteButton.onClick.AddListener(_muteButtonPressed);
			}

			if (PlayerButton != null)
			{
				PlayerButton.onClick.AddListener(_playerButtonPressed);
			}
		}

		public void Init(God god, bool mute, PaperScroll scroll)
		{
			m_myScroll = scroll;
			// SetGod must run before SetMute, which reads God to reach the player's highlighter.
			SetGod(god);
			SetMute(mute);
		}

		public void SetGod(God god)
		{
			this.God = god;
			PlayerNameTextField.text = this.God.Name;
		}

		public void SetMute(bool mute)
		{
			MuteOn.enabled = mute;
			BasePlayer player = this.God.GetPlayer();
			if (player != null)
			{
				PlayerSpeakerHighlighter highlighter = player.GetSpeakerHighlighter();
				if (highlighter)
				{
					highlighter.Mute(mute);
				}
			}
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		void _muteButtonPressed()
		{
			// The new mute state is taken from the icon, so the icon and the highlighter flip
			// together.
			SetMute(!MuteOn.enabled);

			_triggerHandlerIfPresent((int)Event.MuteButtonPressed);
		}

		void _playerButtonPressed()
		{
			PlayerArenaProfileController playerArena = Instantiate(ControllerManager.Instance.Controllers.PlayerArenaProfileController);
			playerArena.Init(God, m_myScroll);
		}

		public void UpdateWithFriendData(SSTP.SSTPFriend friend)
		{
			if (friend != null)
			{
				// Requested and sent invites each show only their own notification and hide the
				// friend icon; either friend status clears both notifications and shows the icon;
				// any other status changes nothing.
				SSTP.SSTPFriend.FriendStatus friendStatus = friend.GetStatus();
				if (friendStatus == SSTP.SSTPFriend.FriendStatus.InviteRequested)
				{
					this.NewFriendNotification.PlayFabID = friend.PlayfabFriend.FriendPlayFabId;
					this.InviteSentNotification.PlayFabID = null;
					this.FriendIcon.gameObject.SetActive(false);
					return;
				}
				else if (friendStatus == SSTP.SSTPFriend.FriendStatus.InviteSent)
				{
					this.NewFriendNotification.PlayFabID = null;
					this.InviteSentNotification.PlayFabID = friend.PlayfabFriend.FriendPlayFabId;
					this.FriendIcon.gameObject.SetActive(false);
					return;
				}
				else if (friendStatus == SSTP.SSTPFriend.FriendStatus.SteamFriends || friendStatus == SSTP.SSTPFriend.FriendStatus.RALRENORFriends)
				{
					this.NewFriendNotification.PlayFabID = null;
					this.InviteSentNotification.PlayFabID = null;
					this.FriendIcon.gameObject.SetActive(true);
					return;
				}
			}
			else
			{
				// A null friend hides the icon but leaves both notification IDs as they were.
				this.FriendIcon.gameObject.SetActive(false);
			}
		}
	}
}
