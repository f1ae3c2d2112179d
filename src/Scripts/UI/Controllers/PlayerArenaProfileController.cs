using RALRENOR.GameStates;
using SSTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	/// <summary>
	/// The profile page of a friend (from the friends list) or of a player in the arena (from the player list),
	/// pushed onto a paper scroll. It shows the name and the friendship and offers what fits it: invite a
	/// stranger, accept or decline a received invite, cancel a sent one, or unfriend. Decline, cancel and
	/// unfriend ask first (FriendInviteMenuController), which calls back OnDeclineConfirm, OnCancelConfirm or
	/// OnUnFriendConfirm.
	/// </summary>
	public class PlayerArenaProfileController : Controller
	{
		public enum Event
		{
			BackButtonPressed,
			FriendshipChanged
		}

		public TextMeshProUGUI PlayerNameText;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI StatusText;
		public Button BackButton;
		public Button InviteButton;
		public Button AcceptButton;
		public Button DeclineButton;
		public Button CancelInviteButton;
		public Button UnfriendButton;

		/// <summary>The PlayFab id of the player shown.</summary>
		public string PlayFabID { get; private set; }
		public string PlayerName { get; private set; }
		public SSTPFriend.FriendStatus Status { get; private set; }
		/// <summary>The state the friends list runs under (null when opened from the arena's player list).</summary>
		public GameState ParentState { get; private set; }
		/// <summary>The player in the arena (null when opened from the friends list).</summary>
		public God God { get; private set; }

		private PaperScroll m_myScroll;

		public override void Awake()
		{
			base.Awake();

			if (BackButton != null)
			{
				BackButton.onClick.AddListener(OnBackPressed);
			}
			if (InviteButton != null)
			{
				InviteButton.onClick.AddListener(_invitePressed);
			}
			if (AcceptButton != null)
			{
				AcceptButton.onClick.AddListener(_acceptPressed);
			}
			if (DeclineButton != null)
			{
				DeclineButton.onClick.AddListener(_declinePressed);
			}
			if (CancelInviteButton != null)
			{
				CancelInviteButton.onClick.AddListener(_cancelInvitePressed);
			}
			if (UnfriendButton != null)
			{
				UnfriendButton.onClick.AddListener(_unfriendPressed);
			}
		}

		/// <summary>Opens the page of an entry of the friends list.</summary>
		public void Init(SSTPFriend friend, PaperScroll scroll, GameState parentState)
		{
			ParentState = parentState;
			God = null;
			PlayFabID = friend.PlayfabFriend.FriendPlayFabId;
			PlayerName = friend.PlayfabFriend.TitleDisplayName;
			Status = friend.GetStatus();
			_open(scroll);
		}

		/// <summary>Opens the page of a player in the arena.</summary>
		public void Init(God god, PaperScroll scroll)
		{
			ParentState = null;
			God = god;
			PlayFabID = god.GodID;
			PlayerName = god.Name;
			SSTPFriend friend = FriendsManager.Instance.GetFriend(god.GodID);
			Status = friend != null ? friend.GetStatus() : SSTPFriend.FriendStatus.Strangers;
			_open(scroll);
		}

		public override bool IsModal()
		{
			return true;
		}

		public override void OnBackPressed()
		{
			if (_isChangingPages())
			{
				return;
			}

			_triggerHandlerIfPresent((int)Event.BackButtonPressed);
			AutoDestroy = true;
			m_myScroll.PopPage();
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		/// <summary>Confirmed in FriendInviteMenuController: removes the friendship.</summary>
		public void OnUnFriendConfirm()
		{
			FriendsManager.Instance.UnFriend(PlayFabID, _onFriendshipRemoved);
		}

		/// <summary>Confirmed in FriendInviteMenuController: withdraws the invite the local player sent.</summary>
		public void OnCancelConfirm()
		{
			FriendsManager.Instance.UnFriend(PlayFabID, _onFriendshipRemoved);
		}

		/// <summary>Confirmed in FriendInviteMenuController: turns down the invite the player sent.</summary>
		public void OnDeclineConfirm()
		{
			FriendsManager.Instance.UnFriend(PlayFabID, _onFriendshipRemoved);
		}

		private void _open(PaperScroll scroll)
		{
			m_myScroll = scroll;
			_refreshScreen();
			m_myScroll.PushPage(this);
		}

		private void _refreshScreen()
		{
			if (PlayerNameText != null)
			{
				if (string.IsNullOrEmpty(PlayerName))
				{
					PlayerNameText.SetLocTerm("MNU_NameUnknown");
				}
				else
				{
					PlayerNameText.text = PlayerName;
				}
			}

			if (LevelText != null)
			{
				LevelText.gameObject.SetActive(God != null);
				if (God != null)
				{
					LevelText.SetLocTerm("MNU_Lvl");
					LevelText.SetLocParam("X", God.Level);
				}
			}

			if (StatusText != null)
			{
				StatusText.SetLocTerm(_statusTerm(Status));
			}

			bool isStranger = Status == SSTPFriend.FriendStatus.Strangers ||
				Status == SSTPFriend.FriendStatus.SteamFriends ||
				Status == SSTPFriend.FriendStatus.OculusFriends;

			_setButtonVisible(InviteButton, isStranger);
			_setButtonVisible(AcceptButton, Status == SSTPFriend.FriendStatus.InviteRequested);
			_setButtonVisible(DeclineButton, Status == SSTPFriend.FriendStatus.InviteRequested);
			_setButtonVisible(CancelInviteButton, Status == SSTPFriend.FriendStatus.InviteSent);
			_setButtonVisible(UnfriendButton, Status == SSTPFriend.FriendStatus.RALRENORFriends);
		}

		private static string _statusTerm(SSTPFriend.FriendStatus status)
		{
			switch (status)
			{
				case SSTPFriend.FriendStatus.InviteSent:
					return "MNU_FriendsStatusInviteSent";
				case SSTPFriend.FriendStatus.InviteRequested:
					return "MNU_FriendsStatusInviteReceived";
				case SSTPFriend.FriendStatus.RALRENORFriends:
					return "MNU_Friends";
				default:
					return "MNU_FriendsStatusUnavailable";
			}
		}

		private static void _setButtonVisible(Button button, bool visible)
		{
			if (button != null)
			{
				button.gameObject.SetActive(visible);
			}
		}

		private void _invitePressed()
		{
			FriendsManager.Instance.InviteFriend(PlayFabID, response => _onFriendshipChanged(response, SSTPFriend.FriendStatus.InviteSent));
		}

		private void _acceptPressed()
		{
			FriendsManager.Instance.AcceptInvite(PlayFabID, response => _onFriendshipChanged(response, SSTPFriend.FriendStatus.RALRENORFriends));
		}

		private void _declinePressed()
		{
			_confirm(SSTPFriend.FriendStatus.InviteRequested);
		}

		private void _cancelInvitePressed()
		{
			_confirm(SSTPFriend.FriendStatus.InviteSent);
		}

		private void _unfriendPressed()
		{
			_confirm(SSTPFriend.FriendStatus.RALRENORFriends);
		}

		private void _confirm(SSTPFriend.FriendStatus mode)
		{
			FriendInviteMenuController confirm = Instantiate(ControllerManager.Instance.Controllers.FriendInviteMenuController);
			confirm.Init(m_myScroll, this, mode);
		}

		private void _onFriendshipRemoved(CloudScriptFriendResponse response)
		{
			_onFriendshipChanged(response, SSTPFriend.FriendStatus.Strangers);
		}

		private void _onFriendshipChanged(CloudScriptFriendResponse response, SSTPFriend.FriendStatus newStatus)
		{
			if (response != null && response.error)
			{
				return;
			}

			Status = newStatus;
			if (this != null)
			{
				_refreshScreen();
			}
			_triggerHandlerIfPresent((int)Event.FriendshipChanged);

			// bring the friends list in line with the backend; the page follows what it says
			FriendsManager.Instance.GetFriends(_onFriendsUpdated);
		}

		private void _onFriendsUpdated(bool success)
		{
			if (!success || this == null)
			{
				return;
			}

			SSTPFriend friend = FriendsManager.Instance.GetFriend(PlayFabID);
			Status = friend != null ? friend.GetStatus() : SSTPFriend.FriendStatus.Strangers;
			_refreshScreen();
		}
	}
}
