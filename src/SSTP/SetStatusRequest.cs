namespace SSTP
{
using System;

/// <summary>One pending "publish my status" call of FriendsManager.SetStatus, with its callbacks.</summary>
public class SetStatusRequest
{
	public FriendStatus Status;
	public Action OnSuccessCallback;
	public Action OnErrorCallback;

	/// <summary>
	/// The callbacks are stored as given; either may be null.
	/// </summary>
	public SetStatusRequest(FriendStatus status, Action onSuccess, Action onError)
	{
		Status = status;
		OnSuccessCallback = onSuccess;
		OnErrorCallback = onError;
	}
}
}
