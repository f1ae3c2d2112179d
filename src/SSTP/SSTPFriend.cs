namespace SSTP
{
using System.Collections.Generic;

/// <summary>
/// One entry of the friends list: the PlayFab friend record (name, id, relationship tags) joined with the
/// friend's Photon online state, which FriendsManager fills after a FindFriends (null while offline).
/// </summary>
public class SSTPFriend
{
	/// <summary>The relationship with the local player.</summary>
	public enum FriendStatus
	{
		Strangers,
		SteamFriends,
		RALRENORFriends,
		InviteSent,
		InviteRequested,
		OculusFriends
	}

	// The PlayFab tags the friend cloud scripts put on a friend record.
	public const string TAG_FRIENDED = "Friended";
	public const string TAG_INVITE_SENT = "InviteSent";
	public const string TAG_INVITE_REQUESTED = "InviteRequested";

	public PlayFab.ClientModels.FriendInfo PlayfabFriend;
	public global::FriendInfo PhotonFriend;

	public SSTPFriend(PlayFab.ClientModels.FriendInfo playfabFriend)
	{
		PlayfabFriend = playfabFriend;
	}

	/// <summary>
	/// The relationship, read from the PlayFab tags: an accepted invite is a game friend, a pending one was
	/// sent or received; a record without tags came from the platform's friends list (Steam).
	/// </summary>
	public FriendStatus GetStatus()
	{
		// No PlayFab record means no relationship.
		if (PlayfabFriend == null)
		{
			return FriendStatus.Strangers;
		}

		List<string> tags = PlayfabFriend.Tags;
		// A missing tag list and an empty one both mean a platform friend.
		if (tags == null || tags.Count == 0)
		{
			return FriendStatus.SteamFriends;
		}
		// Checked in this order: Friended wins over pending tags, a received invite over a sent
		// one, and unknown tags give Strangers.
		if (tags.Contains(TAG_FRIENDED))
		{
			return FriendStatus.RALRENORFriends;
		}
		if (tags.Contains(TAG_INVITE_REQUESTED))
		{
			return FriendStatus.InviteRequested;
		}
		if (tags.Contains(TAG_INVITE_SENT))
		{
			return FriendStatus.InviteSent;
		}
		return FriendStatus.Strangers;
	}
}
}
