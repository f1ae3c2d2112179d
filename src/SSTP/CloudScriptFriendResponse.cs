namespace SSTP
{
using System;

/// <summary>
/// The "response" object that the friend and prize cloud scripts (inviteFriend, acceptInvite, unFriend,
/// getStatus, getPrizes, setPrizes, updateStat) return: their data as a JSON string, or an error and its code.
/// </summary>
[Serializable]
public class CloudScriptFriendResponse
{
	// The script's result as JSON (getStatus: a FriendStatus; getPrizes: the Prizes).
	public string data;
	/// <summary>
	/// Set when the script failed, with errorCode then holding its code.
	/// </summary>
	public bool error;
	public string errorCode;
}
}
