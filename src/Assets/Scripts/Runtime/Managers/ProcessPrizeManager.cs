/*
 * Awards ranked mask prizes to players on the previous version of the "xp" leaderboard.
 * ProcessPrizes stores the place indices and tier sizes, then two chained GetLeaderboard calls
 * fetch the current version and the top 100 of the version before it. A coroutine walks those IDs
 * in rank order, one player at a time: it calls the "getPrizes" cloud script, merges the earned
 * masks into that player's stored prizes in the callback, and writes them back with "setPrizes".
 * The m_readyToAdvance flag, shared by the coroutine and the callbacks, holds the next player back
 * until the previous getPrizes request has succeeded or failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;


using SSTP;

internal class ProcessPrizeManager : SingletonBehaviour<ProcessPrizeManager>
{
    /// <summary>
    /// Starts true so the first player is not held back; cleared for each player and set again by
    /// either getPrizes callback.
    /// </summary>
    private bool m_readyToAdvance = true;
    private int m_firstPlaceIndex;
    private int m_secondPlaceIndex;
    private int m_thirdPlaceIndex;

    /// <summary>
    /// Tier sizes counted from the top of the leaderboard: the player at 0-based rank i gets a
    /// tier's mask when i is below that tier's range. The third range also seeds the coroutine's
    /// countdown.
    /// </summary>
    private int m_firstTierRange;
    private int m_secondTierRange;
    private int m_thirdTierRange;

    /// <summary>
    /// When set, setPrizes is sent a null Prizes value instead of the merged JSON.
    /// </summary>
    private bool m_wipePrizes;
    public void ProcessPrizes(int firstPlaceIndex, int secondPlaceIndex, int thirdPlaceIndex, 
        int firstTierRange, int secondTierRange, int thirdTierRange, bool wipePrizes = false)
    {
        m_firstPlaceIndex = firstPlaceIndex;
        m_secondPlaceIndex = secondPlaceIndex;
        m_thirdPlaceIndex = thirdPlaceIndex;
        m_firstTierRange = firstTierRange;
        m_secondTierRange = secondTierRange;
        m_thirdTierRange = thirdTierRange;
        m_wipePrizes = wipePrizes;
        _getCurrentLeaderboardVersion();
    }

    
    private void _getCurrentLeaderboardVersion()
    {
        PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest
            {
                MaxResultsCount = 100,
                StartPosition = 0,
                StatisticName = "xp"
            },
            result =>
            {
                // Version is the statistic's current version; one less selects the results of the
                // version before it.
                _getLastWeeksTop100(result.Version-1);
            },
            error =>
            {
            });
    }
    private void _getLastWeeksTop100(int version)
    {
        PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest
            {
                MaxResultsCount = 100,
                StartPosition = 0,
                StatisticName = "xp",
                Version = version
            },
            result =>
            {
                
                // Entries come back in rank order, so list position matches 0-based rank.
                var prizeGettingPlayers = result.Leaderboard;
                
                List<string> playFabIds = new List<string>();
                for (int i = 0; i < prizeGettingPlayers.Count; i++)
                {
                    playFabIds.Add(prizeGettingPlayers[i].PlayFabId);
                }
                _kickOffProcessing(playFabIds);
            },
            error =>
            {
                var msg = error.Error;
            });
    }


    private void _kickOffProcessing(List<string> playFabIds)
    {
        StartCoroutine(_process(playFabIds));
    }
    IEnumerator _process(List<string> playFabIds)
    {
        
        // count equals m_thirdTierRange minus the player's rank. With tiers 10, 50, 100: rank 0
        // has count 100 and gets all three masks; rank 20 has 80, fails 80 > 90 and gets the
        // second and third; rank 70 has 30 and gets only the third.
        int count = m_thirdTierRange;
        foreach (string playFabId in playFabIds)
        {
            // Blocks until the previous player's getPrizes callback has run, then waits two more
            // seconds before sending the next request.
            yield return new WaitUntil(()=>m_readyToAdvance);
            m_readyToAdvance = false;
            yield return new WaitForSeconds(2f);

            List<int> maskPrizes = new List<int>();
            if (count > m_thirdTierRange - m_firstTierRange)
            {
                maskPrizes.Add(m_firstPlaceIndex);
            }
            if (count > m_thirdTierRange - m_secondTierRange)
            {
                maskPrizes.Add(m_secondPlaceIndex);
            }
            if (count > m_thirdTierRange - m_thirdTierRange)
            {
                maskPrizes.Add(m_thirdPlaceIndex);
            }
            
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
                {
                    FunctionName = "getPrizes",
                    FunctionParameter = new {ID = playFabId},
                    GeneratePlayStreamEvent = true,
                },
                r=>_getPrizesResult(r, maskPrizes, playFabId), _getPrizesError);
            // Decremented after the request is sent; this player's maskPrizes list was already
            // captured by the callback lambda.
            count--;

        }
    }
    
    
    private void _getPrizesResult(ExecuteCloudScriptResult result, List<int> maskPrizes, string playFabID)
    {
        if (result.FunctionResult != null)
        {

            ((JsonObject)result.FunctionResult).TryGetValue("response", out var response);
            
            // The reply nests JSON in a string: "response" parses to CloudScriptFriendResponse,
            // whose data field is itself the Prizes JSON.
            var prizeInfo = JsonUtility.FromJson<CloudScriptFriendResponse>(response.ToString());
            var prizes = JsonUtility.FromJson<Prizes>(prizeInfo.data);
            // With no stored prizes, the first mask in the list, the highest tier earned, becomes
            // MaskIndex and every awarded mask is owned.
            if (prizes == null)
            {
                prizes = new Prizes();
                bool first = false;
                foreach (var maskPrize in maskPrizes)
                {
                    if (!first)
                    {
                        prizes.MaskPrizes.MaskIndex = maskPrize;
                        first = true;
                    }
                    prizes.MaskPrizes.Owned.Add(maskPrize);
                }
            }
            else
            {
                // Existing prizes keep their MaskIndex; only masks not yet owned are appended.
                foreach (var maskPrize in maskPrizes)
                {
                    if (!prizes.MaskPrizes.Owned.Contains(maskPrize))
                    {
                        prizes.MaskPrizes.Owned.Add(maskPrize);
                    }
                }
            }
            
            
            
            var json = prizes.toJson();

            // A null Prizes parameter is sent when wiping or when nothing is owned.
            if (m_wipePrizes || prizes.MaskPrizes.Owned.Count == 0)
            {
                json = null;
            }
            
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
                {
                    FunctionName = "setPrizes",
                    FunctionParameter = new {ID = playFabID, Prizes = json},
                    GeneratePlayStreamEvent = true
                },
                r => _setPrizesResult(r, playFabID), _setPrizesError);
        }

        // Released even when FunctionResult is null, so the coroutine moves on; the setPrizes
        // request is not waited for.
        m_readyToAdvance = true;
    }

    private void _getPrizesError(PlayFabError error)
    {
        RALRENORLog.Error($"#PRIZES# {__FUNCTION_._} error {error.GenerateErrorReport()} Run the Routine again.");
        // Releasing here lets the coroutine go on to the next player instead of waiting forever.
        m_readyToAdvance = true;
    }
    private void _setPrizesResult(ExecuteCloudScriptResult result, string playFabID)
    {
        if (result.FunctionResult != null)
        {

            ((JsonObject)result.FunctionResult).TryGetValue("response", out var response);
            
            var resp = JsonUtility.FromJson<CloudScriptFriendResponse>(response.ToString());
            if (resp.error)
            {
                RALRENORLog.Error($"#PRIZES# Error for ID: {playFabID}, {resp.errorCode}");
            }
        }
    }

    private void _setPrizesError(PlayFabError error)
    {
        RALRENORLog.Error($"#PRIZES# {__FUNCTION_._} error {error.GenerateErrorReport()}");
    }


}


/// <summary>
/// Serializable so JsonUtility can read and write it inside Prizes; MaskIndex is the chosen mask
/// and Owned holds every mask the player has.
/// </summary>
[System.Serializable]
public class MaskPrizes
{
    public int MaskIndex;
    public List<int> Owned = new List<int>();

    public bool IsMaskOwned(int index)
    {
        return Owned.Contains(index);
    }
}
