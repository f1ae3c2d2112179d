/*
 * Holds the player's trials progress as one TrialInstance per trial, linked by list position to
 * data.Trials after loading. The constructor and PostDeserialize both set the static Instance, and
 * TheTrialsMatchSettings reads this global. AddMatchResult records the previous and new result for
 * a match before storing the new one and saving the profile. Setting CurrentTrial clears those two
 * results. Merge combines two progress sets trial by trial and match by match, first growing the
 * data asset if a save holds more trials than it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALRENOR.AI;
using UnityEngine;
using FullSerializer;
using JetBrains.Annotations;
using RALRENOR.Net;

namespace RALRENOR.GameModes.Trials
{
    [Serializable]
    public class TheTrialsInstance
    {
        /// <summary>
        /// Trials is the only instance state FullSerializer saves here. The fields marked fsIgnore
        /// are rebuilt or reset after loading.
        /// </summary>
        public List<TrialInstance> Trials;
        
        [fsIgnore] public TrialInstance CurrentTrial {
            get { return m_currentTrial; }
            set {
                // The value's TrialData is read to build the log string, so setting a null trial
                // throws.
                Log("setting current trial to:" + value.TrialData.DevTitle);
                m_currentTrial = value;
                // The before and after results are cleared because they refer to a match of the
                // previously current trial.
                OldMatchResult = null;
                NewMatchResult = null;
            }
        }

        public static void Log(string s)
        {
        }

        [fsIgnore]
        private TrialInstance m_currentTrial;

        [fsIgnore]
        public MatchResult OldMatchResult { get; private set; }

        [fsIgnore]
        public MatchResult NewMatchResult { get; private set; }

        [fsIgnore]
        public TheTrialsData Data;

        /// <summary>
        /// This points to the most recently constructed or post-deserialized instance.
        /// </summary>
        public static TheTrialsInstance Instance { get; private set; }

        public TheTrialsInstance([NotNull] TheTrialsData theTrialsData)
        {
            if (theTrialsData == null) throw new ArgumentNullException("theTrialsData");
            Data = theTrialsData;
            Instance = this;
            _checkInitTrials();
        }

        public void AddMatchResult(MatchResult matchResult)
        {
            Log("AddMatchResult:"+matchResult.MatchData.Name);
            TrialInstance trialInstance = matchResult.TrialInstance;
            // The trial's earlier result for this match is captured before the new one is added,
            // so both can be compared afterwards.
            OldMatchResult = trialInstance.GetMatchInstance(matchResult.MatchData);
            NewMatchResult = matchResult;
            trialInstance.AddMatchResult(matchResult);
            // Saving is skipped when no player profile is loaded.
            if (PlayerProfile.CurrentPlayer != null)
            {
                PlayerProfile.CurrentPlayer.SaveAllSettings();
            }
        }

        public void PostDeserialize([NotNull] TheTrialsData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Instance = this;
            PatchupData(data);
        }

        public void PatchupData([NotNull] TheTrialsData data)
        {
            Data = data;
            _checkInitTrials();
            // Trial i is linked to data.GetTrialData(i). Saved trials beyond the data's count get
            // null TrialData and a warning, but stay in the list.
            for (int trialIdx = 0; trialIdx < Trials.Count; trialIdx++)
            {
                TrialInstance trialInstance = Trials[trialIdx];
                TrialData trialData = data.GetTrialData(trialIdx);
                trialInstance.TrialData = trialData;
                if (trialData == null)
                {
                    UnityEngine.Debug.LogWarning("no trail data for trial idx:" + trialIdx + " -- this is fine if you're switch branches with different trial counts");
                }
                if (trialInstance.MatchResults != null && trialData != null)
                {
                    int matchCount = trialInstance.MatchResults.Count;
                    for (int matchIdx = 0; matchIdx < matchCount; matchIdx++)
                    {
                        MatchResult matchResult = trialInstance.MatchResults[matchIdx];
                        // Saved results past the end of the trial's Matches list are not relinked
                        // and keep whatever MatchData they already had.
                        if (!trialData.Matches.CheckBounds(matchIdx))
                            break;
                        MatchData matchData = trialData.Matches[matchIdx];
                        matchResult.MatchData = matchData;
                    }
                }
            }
        }

        private void _checkInitTrials()
        {
            if (Trials == null)
            {
                Trials = new List<TrialInstance>();
            }

            // Missing trials are only appended and nothing is trimmed. For example, data with 5
            // trials and a save with 3 gains two fresh entries.
            for (int i = 0; i < Data.TrialsCount; i++)
            {
                if (Trials.Count <= i)
                {
                    Trials.Add(new TrialInstance(Data.GetTrialData(i)));
                }
            }
        }

        public void DebugWin()
        {
            // Records a random result for NextMatchData as if a match had been played. The top
            // score is 1 to 5 and the time is 120 to 539 seconds. The time divided by 180 (0, 1 or
            // 2) is passed as the round argument of CalculateStars.
            int maxScore = UnityEngine.Random.Range(1, 6);
            int losingScore = maxScore -UnityEngine.Random.Range(2, maxScore);
            int minTime = 180;
            int time = UnityEngine.Random.Range(minTime-60, minTime * 3 );
            int timeMultiplier = time / minTime;
            MatchResult matchInfo = new MatchResult(NextMatchData, maxScore, losingScore, TheTrialsMatchSettings.CalculateStars(CurrentTrial.GameModeData, losingScore,maxScore, timeMultiplier), time);
            AddTestResult(matchInfo);
        }

        public MatchData NextMatchData { get { return CurrentTrial.NextMatchData; } }

        public void AddTestResult(MatchResult matchInfo)
        {
            AddMatchResult(matchInfo);
        }

        /// <summary>
        /// Finds the first trial whose Matches contains this exact MatchData object, or returns
        /// null. Every trial must have a non-null TrialData, or this throws.
        /// </summary>
        public TrialInstance GetTrialInstance(MatchData matchData)
        {
            for (int i = 0; i < Trials.Count; i++)
            {
                TrialInstance trialInstance = Trials[i];
                for (int j = 0; j < trialInstance.TrialData.Matches.Count; j++)
                {
                    if (trialInstance.TrialData.Matches[j] == matchData)
                    {
                        return trialInstance;
                    }
                }
            }

            return null;
        }
        
        public static TheTrialsInstance Merge(TheTrialsInstance trials1, TheTrialsInstance trials2, [JetBrains.Annotations.NotNull] TheTrialsData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (trials1 == null) { trials1 = new TheTrialsInstance(data); }
            if (trials2 == null) { trials2 = new TheTrialsInstance(data); }
            int maxTrialCount = Math.Max(trials1.Trials.Count, trials2.Trials.Count);
            // Adds placeholder TrialData to the passed data asset until it covers the larger save.
            // Each placeholder has as many blank matches as the larger save has results for that
            // trial. For example, data with 4 trials and saves with 4 and 6 gains trials 4 and 5.
            while (data.Trials.Count < maxTrialCount)
            {
                int trialIdx = data.Trials.Count;
                int numMatchesTrial1 = _numMatchesForTrialIdx(trials1, trialIdx);
                int numMatchesTrial2 = _numMatchesForTrialIdx(trials2, trialIdx);
                int maxMatches = Math.Max(numMatchesTrial1, numMatchesTrial2);
                data.Trials.Add(new TrialData(maxMatches));
            }
            trials1.PatchupData(data);
            trials2.PatchupData(data);
            // After patching, both inputs and the output hold at least data's trial count, so
            // indexing up to maxTrialCount cannot run past their ends.
            TheTrialsInstance outputInstance = new TheTrialsInstance(trials1.Data);
            for (int trialIdx = 0; trialIdx < maxTrialCount; trialIdx++)
            {
                TrialInstance trial1 = trials1.Trials[trialIdx];
                TrialInstance trial2 = trials2.Trials[trialIdx];
                if (trialIdx >= outputInstance.Trials.Count)
                {
                    outputInstance.Trials.Add(new TrialInstance(trial1.TrialData));
                }
                TrialInstance outputTrial = outputInstance.Trials[trialIdx];
                // A trial counts as seen if either save saw it.
                outputTrial.Seen = trial1.Seen || trial2.Seen;
                // Each match index up to the longer result list is merged. Every such index exists
                // in at least one of the two lists, so _mergeMatch does not reach its throw here.
                int maxMatches = Mathf.Max(trial1.MatchResults.Count, trial2.MatchResults.Count);
                for (int matchIdx = 0; matchIdx < maxMatches; matchIdx++)
                {
                    MatchResult matchResult = _mergeMatch(trial1, trial2, matchIdx);
                    outputTrial.MatchResults.Add(matchResult);
                }

            }

            return outputInstance;
        }

        private static int _numMatchesForTrialIdx([NotNull]TheTrialsInstance trials, int trialIdx)
        {
            // A trial index beyond this save's list counts as having zero results.
            if (trials.Trials.CheckBounds(trialIdx))
            {
                return trials.Trials[trialIdx].MatchResults.Count;
            }else
                return 0;
        }

        private static MatchResult _mergeMatch([NotNull]TrialInstance trial1, [NotNull]TrialInstance trial2, int matchIdx)
        {
            if (trial1 == null) throw new ArgumentNullException("trial1");
            if (trial2 == null) throw new ArgumentNullException("trial2");
            MatchResult m1 = null;
            if (trial1.MatchResults.CheckBounds(matchIdx))
            {
                m1 = trial1.MatchResults[matchIdx];
            }

            MatchResult m2 = null;
            if (trial2.MatchResults.CheckBounds(matchIdx))
            {
                m2 = trial2.MatchResults[matchIdx];
            }

            // When both saves hold a result, MatchResult.Merge combines them. Otherwise the single
            // existing result is used as it is.
            if (m1 != null && m2 != null)
                return MatchResult.Merge(m1, m2);
            if (m1 != null)
                return m1;
            if (m2 != null)
                return m2;
            throw new ArgumentException("index", "index is out of bounds:"+matchIdx);
        }
    }
}
