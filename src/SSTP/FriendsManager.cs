/*
 * Keeps the local player's friend list and presence in step with PlayFab, Photon and Steam.
 * GetFriends fills FriendList from PlayFab and sorts it by display name. GetOnlineFriends then
 * asks Photon which of those IDs are online, and OnUpdatedFriendList copies the answers back onto
 * the matching entries. Invite, accept and unfriend go through PlayFab cloud functions that share
 * one busy flag and one stored pair of callbacks, while GetStatus keeps its callbacks per call.
 * SetStatus writes the player's own status JSON to PlayFab user data and mirrors it into Steam
 * rich presence.
 */
namespace SSTP
{
using System;
using System.Collections.Generic;
using RALRENOR;
using UnityEngine;
using Sirenix.OdinInspector; //ButtonAttribute
using Sirenix.Utilities;
using PlayFab;
using PlayFab.ClientModels;

public class FriendsManager : SingletonBehaviour<FriendsManager>
{
	public bool DebugStopAutoUpdate = false;
	public List<SSTPFriend> FriendList = new List<SSTPFriend>();
	public int TimeStampDuration = 15 * 60;

	/// <summary>
	/// Completion callback for the pending Photon lookup; GetOnlineFriends sets it, and
	/// OnUpdatedFriendList fires it once and then clears it.
	/// </summary>
	System.Action m_updatedFriendsCallback;

	/// <summary>
	/// Caller's callback for the GetFriends request in flight; it is cleared after it runs, so it
	/// fires at most once.
	/// </summary>
	System.Action<bool> m_getFriendsCallback;

	/// <summary>
	/// InviteFriend, AcceptInvite and UnFriend all store their callbacks here; only one of those
	/// requests can be in flight at a time, so one pair is enough.
	/// </summary>
	System.Action<CloudScriptFriendResponse> m_onSuccessCallback;
	System.Action<PlayFabError> m_onErrorCallback;

	/// <summary>
	/// Set while a GetFriends request is out and cleared only in _triggerGetFriendsCallback, so any
	/// further GetFriends call is ignored until then.
	/// </summary>
	bool m_busyGettingFriends = false;
	/// <summary>
	/// One debounce flag shared by the three cloud friend calls; while any of them is pending, the
	/// others are dropped.
	/// </summary>
	bool m_busyMakingPlayfabRequest = false;

	/// <summary>
	/// While a function is queued, Update counts this timer down and runs the function at zero,
	/// then restarts the timer at TimeBetweenPlayfabCalls (0.5 by default).
	/// </summary>
	public float TimeBetweenPlayfabCalls = 0.5f;
	float m_timeUntilCallQueuedPlayfabFunc = 0f;
	System.Action m_queuedPlayfabFunc = null;

	/// <summary>
	/// Goes through the normal SetStatus path, so nothing is sent when IgnorePlayfab is set, and
	/// the PlayFab write is asynchronous.
	/// </summary>
	public void OnApplicationQuit()
	{
		// set our status to offline before app quits
		SetStatus(FriendStatus.eStatus.Offline);
	}

	public void Update()
	{
		if (m_queuedPlayfabFunc != null)
		{
			m_timeUntilCallQueuedPlayfabFunc -= Time.deltaTime;
			if (m_timeUntilCallQueuedPlayfabFunc <= 0f)
			{
				// The timer only counts down while something is queued, so with the default of 0.5
				// the next queued function waits half a second of frame time after it is queued.
				m_timeUntilCallQueuedPlayfabFunc = TimeBetweenPlayfabCalls;
				m_queuedPlayfabFunc();
				m_queuedPlayfabFunc = null;
			}
		}
	}

	[Sirenix.OdinInspector.Button]
	public void GetFriends(System.Action<bool> getFriendsCallback = null, bool includeFaceBook = false, bool includeSteam = false)
	{
		// Both early returns leave the callback uncalled and the busy flag untouched.
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		if (!PlayfabAuthenticator.IsAuthenticated)
		{
			return;
		}

		// While busy, or with DebugStopAutoUpdate on, the call is dropped, and its callback is
		// never stored or called.
		if (m_busyGettingFriends == false && DebugStopAutoUpdate == false)
		{
			m_busyGettingFriends = true;
			m_getFriendsCallback = getFriendsCallback;

			var r = new GetFriendsListRequest()
			{
				IncludeFacebookFriends = includeFaceBook,
				IncludeSteamFriends = includeSteam
			};
			PlayFabClientAPI.GetFriendsList(r,
				_onGetFriendsSuccess,
				_onGetFriendsFailure);
		}
	}

	void _onGetFriendsSuccess(GetFriendsListResult result)
	{
		// The list is rebuilt from scratch, so any PhotonFriend data attached earlier is gone
		// until GetOnlineFriends runs again.
		FriendList.Clear();

		foreach (FriendInfo f in result.Friends)
		{
			FriendList.Add(new SSTPFriend(f));
		}

		var NumFriends = result.Friends.Count;

		// Sorting happens before the callback, so callers see the list in display-name order.
		_sortFriendList(ref FriendList);

		_triggerGetFriendsCallback(true);
	}

	void _sortFriendList(ref List<SSTPFriend> listToSort)
	{
		listToSort.Sort(delegate (SSTPFriend r1, SSTPFriend r2)
		{
			// Null or empty names compare as "", so they sort ahead of named friends; for example,
			// Zed, null, Amy becomes null, Amy, Zed.
			string str1 = r1.PlayfabFriend.TitleDisplayName.IsNullOrEmpty() ? "" : r1.PlayfabFriend.TitleDisplayName;
			string str2 = r2.PlayfabFriend.TitleDisplayName.IsNullOrEmpty() ? "" : r2.PlayfabFriend.TitleDisplayName;

			int facetToRank1 = str1.CompareTo(str2);

			return facetToRank1;
		});
	}

	void _onGetFriendsFailure(PlayFabError error)
	{
		Debug.LogError($"#FRIENDS# {__FUNCTION_._} Here's some debug information:");
		Debug.LogError($"#FRIENDS# {__FUNCTION_._}{error.GenerateErrorReport()}");
		Debug.LogError($"#FRIENDS# {error.ToDebugString()}");

		// The false result reaches the caller only through PlayfabAuthenticator.CanRetryOnError,
		// and m_busyGettingFriends stays set until that callback runs.
		PlayfabAuthenticator.CanRetryOnError(error, () => { _triggerGetFriendsCallback(false); });
	}

	void _triggerGetFriendsCallback(bool state)
	{
		// The busy flag is cleared even when no callback was given; a given callback runs once and
		// is then cleared.
		m_busyGettingFriends = false;
		if (m_getFriendsCallback != null)
		{
			m_getFriendsCallback(state);
			m_getFriendsCallback = null;
		}
	}

	public void GetOnlineFriends(System.Action updatedFriendCallback = null)
	{
		string[] friendIDs = new string[FriendList.Count];

		for (int f = 0; f < FriendList.Count; f++)
		{
			// Each entry's Photon data is reset before the lookup, so friends missing from
			// Photon's answer end up with a null PhotonFriend.
			FriendList[f].PhotonFriend = null;
			friendIDs[f] = FriendList[f].PlayfabFriend.FriendPlayFabId;
		}

		// With an empty friend list no lookup is made, and updatedFriendCallback is never stored
		// or called.
		if (friendIDs.Length > 0)
		{
			m_updatedFriendsCallback = updatedFriendCallback;
			PhotonNetwork.FindFriends(friendIDs);
		}
	}

	/// <summary>
	/// Runs the matching pass first, then the callback stored by GetOnlineFriends, once.
	/// </summary>
	public void OnUpdatedFriendList()
	{
		_updateOnlineFriends();

		// to help alert the caller that we've completed
		if (m_updatedFriendsCallback != null)
		{
			m_updatedFriendsCallback();
			m_updatedFriendsCallback = null;
		}
	}

	void _updateOnlineFriends()
	{
		for (int f = 0; f < PhotonNetwork.Friends.Count; f++)
		{
			// global:: selects the global-namespace FriendInfo held in PhotonNetwork.Friends, not
			// the PlayFab.ClientModels.FriendInfo imported above.
			global::FriendInfo photonFriendInfo = PhotonNetwork.Friends[f];
			string playfabID = photonFriendInfo.UserId;

			// The Photon UserId is matched against the PlayFab ID, the same IDs that
			// GetOnlineFriends sent out; Photon entries with no match are ignored.
			SSTPFriend friend = FriendList.Find(r => r.PlayfabFriend.FriendPlayFabId == playfabID);

			if (friend != null)
			{
				friend.PhotonFriend = photonFriendInfo;
			}
		}
	}

	/// <summary>
	/// Sends the invite through the inviteFriend cloud function; while any of InviteFriend,
	/// AcceptInvite or UnFriend is in flight, the call is dropped along with its callbacks.
	/// </summary>
	public void InviteFriend(string friendPlayfabID, System.Action<CloudScriptFriendResponse> onSuccessCallback = null,
		System.Action<PlayFabError> onErrorCallback = null)
	{
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		// debounce to prevent multiple clicks
		if (m_busyMakingPlayfabRequest == false)
		{
			m_busyMakingPlayfabRequest = true;
			m_onSuccessCallback = onSuccessCallback;
			m_onErrorCallback = onErrorCallback;

			ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest()
			{
				FunctionName = "inviteFriend",
				FunctionParameter = new
				{
					invitedPlayfabID = friendPlayfabID
				},
				GeneratePlayStreamEvent = true
			};

			PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, _inviteFriendResult, _inviteFriendError);
		}
	}

	void _inviteFriendResult(ExecuteCloudScriptResult result)
	{
		// The busy flag clears on any success; when FunctionResult is null, the stored success
		// callback is not called.
		m_busyMakingPlayfabRequest = false;

		if (result.FunctionResult != null)
		{
			_unWrapResponseAndCallSuccessCallback(result);
		}
	}

	void _inviteFriendError(PlayFabError error)
	{
		// _processError clears the busy flag and routes the stored error callback.
		_processError(error);
	}

	public void AcceptInvite(string friendPlayfabID, System.Action<CloudScriptFriendResponse> onSuccessCallback = null,
		System.Action<PlayFabError> onErrorCallback = null)
	{
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		// debounce to prevent multiple clicks
		if (m_busyMakingPlayfabRequest == false)
		{
			m_busyMakingPlayfabRequest = true;
			m_onSuccessCallback = onSuccessCallback;
			m_onErrorCallback = onErrorCallback;

			// Uses the same parameter name, invitedPlayfabID, as the invite call; only
			// FunctionName differs.
			ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest()
			{
				FunctionName = "acceptInvite",
				FunctionParameter = new
				{
					invitedPlayfabID = friendPlayfabID
				},
				GeneratePlayStreamEvent = true
			};

			PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, _acceptInviteResult, _acceptInviteError);
		}
	}

	void _acceptInviteResult(ExecuteCloudScriptResult result)
	{
		m_busyMakingPlayfabRequest = false;

		if (result.FunctionResult != null)
		{
			_unWrapResponseAndCallSuccessCallback(result);
		}
	}

	void _acceptInviteError(PlayFabError error)
	{
		_processError(error);
	}

	public void UnFriend(string friendPlayfabID, System.Action<CloudScriptFriendResponse> onSuccessCallback = null,
		System.Action<PlayFabError> onErrorCallback = null)
	{
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		// debounce to prevent multiple clicks
		if (m_busyMakingPlayfabRequest == false)
		{
			m_busyMakingPlayfabRequest = true;
			m_onSuccessCallback = onSuccessCallback;
			m_onErrorCallback = onErrorCallback;

			// Uses the same parameter shape as InviteFriend and AcceptInvite, with the unFriend
			// function.
			ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest()
			{
				FunctionName = "unFriend",
				FunctionParameter = new
				{
					invitedPlayfabID = friendPlayfabID
				},
				GeneratePlayStreamEvent = true
			};

			PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, _unFriendResult, _unFriendError);
		}
	}

	void _unFriendResult(ExecuteCloudScriptResult result)
	{
		m_busyMakingPlayfabRequest = false;

		if (result.FunctionResult != null)
		{
			_unWrapResponseAndCallSuccessCallback(result);
		}
	}

	void _unFriendError(PlayFabError error)
	{
		_processError(error);
	}

	/// <summary>
	/// FunctionResult must be a JSON object with a "response" entry; that entry is turned back into
	/// a string and parsed into CloudScriptFriendResponse.
	/// </summary>
	void _unWrapResponseAndCallSuccessCallback(ExecuteCloudScriptResult result)
	{
		object response;
		var cloudResultData = (PlayFab.Json.JsonObject)result.FunctionResult;
		cloudResultData.TryGetValue("response", out response);
		CloudScriptFriendResponse responseObj = JsonUtility.FromJson<CloudScriptFriendResponse>(response.ToString());
		if (m_onSuccessCallback != null)
		{
			m_onSuccessCallback(responseObj);
			m_onSuccessCallback = null;
		}
	}

	void _processError(PlayFabError error)
	{
		// The busy flag clears at once so a new request can start; the error callback runs only
		// through CanRetryOnError.
		m_busyMakingPlayfabRequest = false;
		PlayfabAuthenticator.CanRetryOnError(error, () =>
		{
			if (m_onErrorCallback != null)
			{
				m_onErrorCallback(error);
				m_onErrorCallback = null;
			}
		});
	}

	/// <summary>
	/// Linear search that skips entries with no PlayfabFriend; the first match wins, and the result
	/// is null if there is none.
	/// </summary>
	public SSTPFriend GetFriend(string id)
	{
		for (int friendNum = 0; friendNum < FriendList.Count; friendNum++)
		{
			if (FriendList[friendNum].PlayfabFriend != null && FriendList[friendNum].PlayfabFriend.FriendPlayFabId == id)
			{
				return FriendList[friendNum];
			}
		}
		return null;
	}

	// true if we've received an invite that we haven't responded to yet
	public bool HasPendingRequests()
	{
		for (int friendNum = 0; friendNum < FriendList.Count; friendNum++)
		{
			SSTPFriend friend = FriendList[friendNum];

			// if we're requested and we didn't accept, we specifically have a pending friend request
			if (friend.PlayfabFriend.Tags.IsNullOrEmpty() == false)
			{
				// The InviteRequested tag marks an invite that was received; InviteSent, checked
				// in IsSent, marks one that was sent.
				if (friend.PlayfabFriend.Tags.Contains("InviteRequested"))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsPending(string playfabID)
	{
		SSTPFriend friend = GetFriend(playfabID);

		// Unknown IDs and entries with null or empty Tags count as not pending.
		return friend != null &&
			friend.PlayfabFriend.Tags.IsNullOrEmpty() == false &&
			friend.PlayfabFriend.Tags.Contains("InviteRequested");
	}

	public bool IsSent(string playfabID)
	{
		SSTPFriend friend = GetFriend(playfabID);

		return friend != null &&
			friend.PlayfabFriend.Tags.IsNullOrEmpty() == false &&
			friend.PlayfabFriend.Tags.Contains("InviteSent");
	}

	/// <summary>
	/// No busy flag guards this call; each call's callbacks live in their own closures, so
	/// overlapping calls don't overwrite each other.
	/// </summary>
	public void GetStatus(string friendPlayfabID, System.Action<CloudScriptFriendResponse> onSuccessCallback = null,
		System.Action<PlayFabError> onErrorCallback = null)
	{
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest()
		{
			FunctionName = "getStatus",
			FunctionParameter = new
			{
				friendPlayFabId = friendPlayfabID
			},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, (result) => { _getStatusResult(result, onSuccessCallback); },
			(error) => { _getStatusError(error, onErrorCallback); });
	}

	void _getStatusResult(ExecuteCloudScriptResult result, System.Action<CloudScriptFriendResponse> onSuccessCallback = null)
	{
		if (result.FunctionResult != null)
		{
			object response;
			var cloudResultData = (PlayFab.Json.JsonObject)result.FunctionResult;
			cloudResultData.TryGetValue("response", out response);
			CloudScriptFriendResponse responseObj = JsonUtility.FromJson<CloudScriptFriendResponse>(response.ToString());
			if (onSuccessCallback != null)
			{
				onSuccessCallback(responseObj);
			}
		}
	}

	void _getStatusError(PlayFabError error, System.Action<PlayFabError> onErrorCallback = null)
	{
		m_busyMakingPlayfabRequest = false;

		PlayfabAuthenticator.CanRetryOnError(error, () =>
		{
			if (onErrorCallback != null)
			{
				onErrorCallback(error);
			}
		});
	}

	/// <summary>
	/// Convenience overload that packs the arguments into a FriendStatus inside a SetStatusRequest.
	/// </summary>
	public void SetStatus(FriendStatus.eStatus status, string roomName = null, Faction? map = null, int? statVersion = null,
		System.Action successCallback = null,
		System.Action errorCallback = null)
	{
		SetStatus(new SetStatusRequest(new FriendStatus(status, roomName, map, statVersion), successCallback, errorCallback));
	}

	public void SetStatus(SetStatusRequest statusReq)
	{

		if (!UserInfo.Current.IgnorePlayfab)
		{
			// Any exception thrown while building or sending the request is swallowed, and in that
			// case neither status callback runs.
			try
			{
				// Stamping comes before serialization, so whatever SetTimeStamp changes is
				// included in the string sent to both Steam and PlayFab.
				statusReq.Status.SetTimeStamp();
				string statusStr = JsonUtil.Serialize(statusReq.Status);

				// Steam is updated before the PlayFab write, whatever the outcome of that write.
				_setPlatformStatus(statusReq.Status, statusStr);

				// The status JSON is stored under the user data key "status".
				var request = new UpdateUserDataRequest()
				{
					Data = new Dictionary<string, string>
					{
						{"status", statusStr},
					}
				};

				PlayFabClientAPI.UpdateUserData(request,
					(UpdateUserDataResult result) => {
						if (statusReq.OnSuccessCallback != null)
						{
							statusReq.OnSuccessCallback();
						}
					},
					(PlayFabError error) => {
						PlayfabAuthenticator.CanRetryOnError(error, () =>
						{
							if (statusReq.OnErrorCallback != null)
							{
								statusReq.OnErrorCallback();
							}
						});
					}
				);
			}
			catch (System.Exception)
			{
				// Trap the failure here. Not a good sign...
			}
		}
	}

	void _setPlatformStatus(FriendStatus status, string serializedStatus)
	{
		if (!UserInfo.Current.IgnoreSteam)
		{
			string _localizedStatus = null;
			string _localizedRoomName = null;
			string _connect = null;

			if (status != null)
			{
				// status.Status is a string compared with enum names, so at most one branch
				// matches; only InArena also sets the room name and the connect string.
				if (status.Status == FriendStatus.eStatus.InRealm.ToString())
				{
					_localizedStatus = "#MNU_FriendsStatusRealm";
				}
				else if (status.Status == FriendStatus.eStatus.InSinglePlayerPractice.ToString())
				{
					_localizedStatus = "#MNU_FriendsStatusPractice";
				}
				if (status.Status == FriendStatus.eStatus.InTrials.ToString())
				{
					_localizedStatus = "#MNU_FriendsStatusTrials";
				}
				if (status.Status == FriendStatus.eStatus.InArena.ToString())
				{
					_localizedStatus = "#MNU_FriendsStatusInArena";
					_localizedRoomName = status.RoomName;
					// The connect value wraps the full serialized status in quotes after
					// -joingame.
					_connect = $"-joingame \"{serializedStatus}\"";
				}
			}

			// All three keys are written every time, so a null status or any other state sets them
			// to null.
			Steamworks.SteamFriends.SetRichPresence("arenaname", _localizedRoomName);
			Steamworks.SteamFriends.SetRichPresence("steam_display", _localizedStatus);
			Steamworks.SteamFriends.SetRichPresence("connect", _connect);

		}
	}

	[Sirenix.OdinInspector.Button]
	public void AddFriend(int count = 1)
	{
		for (int i = 0; i < count; i++)
		{
			// Placeholders get only a display name and no PlayFab ID; numbering restarts at 0 on
			// each call, so repeated presses repeat names.
			SSTPFriend newFriend = new SSTPFriend(new FriendInfo()
			{
				TitleDisplayName = "Friend " + i
			});
			FriendList.Add(newFriend);
		}
	}

	[Sirenix.OdinInspector.Button]
	public void RandomizeFriendStatus()
	{
		for (int i = 0; i < FriendList.Count; i++)
		{
			var playfabFriend = FriendList[i].PlayfabFriend;

			List<string> stats = new List<string>();
			// Range with int bounds excludes 4, so cases 0 to 3 cover every result, and case 3
			// leaves Tags null.
			switch (UnityEngine.Random.Range(0, 4))
			{
				case 0:
					{
						stats.Add("Friended");
						break;
					}
				case 1:
					{
						stats.Add("InviteRequested");
						break;
					}
				case 2:
					{
						stats.Add("InviteSent");
						break;
					}
				case 3:
					{
						stats = null;
						break;
					}
				default: break;
			}

			playfabFriend.Tags = stats;
		}
	}

	[Sirenix.OdinInspector.Button]
	public void DebugRemoveFriends(int count = 1)
	{
		for (int i = 0; i < count; i++)
		{
			// Removes from the front; extra iterations on an empty list do nothing.
			if (FriendList.Count > 0)
			{
				FriendList.RemoveAt(0);
			}
		}
	}
}
}
