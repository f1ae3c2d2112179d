using RALRENOR.GameStates;
using SSTP;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
	/// <summary>
	/// The badge on the pause menu's player-list button: shown when one of the other players in the room has
	/// sent the local player a friend request. Setting ReconcilRoomGods (the pause menu does so when it opens)
	/// rechecks the room's gods against the friends list on the next frame.
	/// </summary>
	public class NewFriendsNotification : MonoBehaviour
	{
		/// <summary>The badge's visual (a child, so that this component keeps updating while it is hidden).</summary>
		public GameObject Badge;

		/// <summary>Set to recheck the room's gods on the next frame; cleared once done.</summary>
		public bool ReconcilRoomGods;

		public bool HasNewFriends { get; private set; }

		private void Update()
		{
			if (!ReconcilRoomGods)
			{
				return;
			}

			ReconcilRoomGods = false;
			HasNewFriends = _anyRoomGodHasInvitedUs();

			if (Badge != null)
			{
				Badge.SetActive(HasNewFriends);
			}
		}

		private static bool _anyRoomGodHasInvitedUs()
		{
			if (ActiveRoomState.Instance == null || ActiveRoomState.Instance.Room == null || FriendsManager.Instance == null)
			{
				return false;
			}

			God localGod = Player.LocalPlayer != null ? Player.LocalPlayer.God : null;
			var gods = ActiveRoomState.Instance.Room.Gods;
			for (int i = 0; i < gods.Count; ++i)
			{
				God god = gods[i];
				if (god != null && god != localGod && FriendsManager.Instance.IsPending(god.GodID))
				{
					return true;
				}
			}

			return false;
		}
	}
}
