/*
 * Submits a named integer statistic through the updateStat PlayFab cloud function. It unpacks the
 * "response" JSON into a CloudScriptFriendResponse for the success callback and routes errors
 * through PlayfabAuthenticator.CanRetryOnError.
 */
namespace SSTP
{
using System;
using RALRENOR;
using UnityEngine;
using Sirenix.OdinInspector; //ButtonAttribute
using PlayFab;
using PlayFab.ClientModels;

public class LeaderboardManager : SingletonBehaviour<LeaderboardManager>
{
	public void UpdateStatistic(string statName, int statValue,
		System.Action<CloudScriptFriendResponse> onSuccessCallback = null,
		System.Action<PlayFabError> onErrorCallback = null)
	{
		// Returns without calling either callback when PlayFab is ignored or the account is a dev
		// account, so dev play never posts stats.
		if (UserInfo.Current.IgnorePlayfab)
		{
			return;
		}

		if (UserInfo.Current.DevAccount)
		{
			return;
		}

		var cloudScriptRequest = new ExecuteCloudScriptRequest()
		{
			FunctionName = "updateStat",
			FunctionParameter = new
			{
				 statName = statName,
				 statValue = statValue
			},
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest,
			(r) => { _getStatusResult(r, onSuccessCallback); },
			(e) => { _getStatusError(e, onErrorCallback); });
	}

	void _getStatusResult(ExecuteCloudScriptResult result, System.Action<CloudScriptFriendResponse> onSuccessCallback = null)
	{
		// A null FunctionResult skips the success callback; otherwise the result must be a JSON
		// object with a "response" entry.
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
		// The error report is logged before any retry decision.
		Debug.Log($"#LB#{__FUNCTION_._} {error.GenerateErrorReport()}");
		PlayfabAuthenticator.CanRetryOnError(error, () =>
		{
			if (onErrorCallback != null)
			{
				onErrorCallback(error);
			}
		});
	}
}
}
