using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using RALRENOR.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace RALRENOR.GameModes.Trials
{
	/// <summary>
	/// A serializable class which contains all we need to rehydrate a match at any point
	/// </summary>
	[Serializable]
	public class TrialInstance
	{
		public bool Seen = false;
		public const int NONE_EARNED_INDEX = -1;

		[FullSerializer.fsIgnore] // Temp, just storing reference. Also, TrialData is a Unity Object, fsIgnore doesn't work when nested inside of one those (inception. )
		public TrialData TrialData;

		[UnityEngine.SerializeField]
		List<MatchResult> Results;


		[FullSerializer.fsIgnore]
		public GameMode GameMode { get { return TrialData.GameMode; } }

		[FullSerializer.fsIgnore]
		public GameModeData GameModeData { get { return GameplayDataManager.Instance.Data.GetGameModeData(GameMode); } }

		/// <summary>
		/// List of MatchResults
		/// </summary>
		/// <returns></returns>
		public List<MatchResult> MatchResults
		{
			get
			{
				// A deserialized instance may lack the list, so it is created on first access.
				if( Results == null )
				{
					Results = new List<MatchResult>();
				}
				return Results;
			}
		}

		public TrialInstance([JetBrains.Annotations.NotNull]TrialData trialData)
		{
			if(trialData == null) { throw new ArgumentNullException("trialData"); }

			this.TrialData = trialData;
			Results = new List<MatchResult>();
		}

		/// <summary>
		/// Determines if the trial is complete at this stage in time
		/// </summary>
		/// <value><c>true</c> if trial complete; otherwise, <c>false</c>.</value>
		public bool TrialComplete
		{
			get
			{
				// Results hold one entry per played match, won or lost, so one attempt at every
				// match is enough to complete the trial.
				return Results.Count >= TrialData.Matches.Count;
			}
		}

		/// <summary>
		/// Returns the number of matches won in this trial instance
		/// </summary>
		/// <returns>The count.</returns>
		public int WinCount()
		{
			return Results.Count( r => r.IsWin );
		}

		/// <summary>
		/// Returns the zero-based index of the available match
		/// The player has either won exactly 0 matches, or N matches, and is only allowwed to fight the Nth
		/// </summary>
		/// <value>The next match index.</value>
		public int NextMatchIndex
		{
			get
			{
				// This is the index after the last win. No wins gives -1 + 1 = 0, and wins at
				// matches 0 and 1 give 2.
				return ( Results.FindLastIndex( r => r.IsWin ) + 1 );
			}
		}

		/// <summary>
		/// Returns the latest match data, if available, otherwise the last match data
		/// </summary>
		/// <value>The latest match data.</value>
		public MatchData LatestMatchData
		{
			get
			{
				return TrialData.Matches.ItemClamped(NextMatchIndex);
			}
		}
		
		/// <summary>
		/// Returns the next match data, or null if done with this trial
		/// </summary>
		/// <value>The next match data.</value>
		public MatchData NextMatchData
		{
			get
			{
				return TrialData.Matches.ItemOrNull(NextMatchIndex);
			}
		}

		public int EarnedMedalIndex
		{
			get
			{
				int starsEarned = StarsEarned;
				return TrialData.GetEarnedMedalIndex(starsEarned);
			}
		}

		/// <summary>
		/// Results keep one entry per match name, and a replay is merged into that slot. Telemetry
		/// runs first so it sees the old star count.
		/// </summary>
		public void AddMatchResult(MatchResult matchResult)
		{
			MatchResult oldMatchResult = GetMatchInstance(matchResult.MatchData);

			_updateMatchTelemetry(matchResult, oldMatchResult);

			if(oldMatchResult != null)
			{
				int matchInstanceIndex = _getMatchInstanceIndex(matchResult.MatchData);

				matchResult = MatchResult.Merge(matchResult, oldMatchResult);
				Results[matchInstanceIndex] = matchResult;
			}
			else
			{
				Results.Add(matchResult);
			}
		}

		private void _updateMatchTelemetry(MatchResult matchResult, MatchResult oldMatchResult)
		{
			TelemetryData telemetry = PlayerProfile.CurrentPlayer.Telemetry;
			if(telemetry == null)
			{
				UnityEngine.Debug.Log("telemetry data is null");
				return;
			}

			// The match is found by reference, not by name. matchResult.MatchData must be one of
			// TrialData.Matches, or the index is -1.
			int matchIndex = TrialData.Matches.FindIndex(md => (md == matchResult.MatchData));
			int oldStars = oldMatchResult == null?0:oldMatchResult.Stars;
			bool gotMoreStars = matchResult.Stars > oldStars;

			// Unlisted modes and chapters fall back to the chapter 1 war counters.
			string modeName = "sp_war1";
			StarAttempts[] starAttempts = telemetry.spwar1sa;
			switch (GameMode)
			{
				case GameMode.War:
					switch (TrialData.Chapter)
					{
						case 1:
							modeName = "sp_war1";
							starAttempts = telemetry.spwar1sa;
							break;
						case 2:
							modeName = "sp_war2";
							starAttempts = telemetry.spwar2sa;
							break;
					}
					break;
				case GameMode.KillTheKing:
					starAttempts = telemetry.spktksa;
					modeName = "sp_ktk";
					break;
				case GameMode.OrderlyDestruction:
					starAttempts = telemetry.spodsa;
					modeName = "sp_od";
					break;
			}
			// The attempt count rises on every result. One event is sent for each newly earned
			// star. For example, going from 1 to 3 stars sends events for stars 2 and 3, both with
			// the same count.
			starAttempts[matchIndex].M++;
			if(gotMoreStars)
			{
				for (int star = oldStars; star < matchResult.Stars; star++)
				{
					string eventName = modeName + "_mode_match_" + (matchIndex + 1) + "_" + (star + 1) + "_star_attempts";
					SingletonBehaviour<Telemetry>.Instance.SendEventImmediate(eventName, new Dictionary<string, object>{ {"Attempts", starAttempts[matchIndex].M} }, false);
				}
			}

		}

		public MatchResult GetMatchInstance(MatchData matchData)
		{
			int matchInstanceIndex = _getMatchInstanceIndex(matchData);
			return Results.ItemOrNull(matchInstanceIndex);
		}

		private int _getMatchInstanceIndex(MatchData matchData)
		{
			// Entries are matched by MatchData name, unlike the telemetry lookup.
			return Results.FindIndex(mi => mi.MatchData.Name == matchData.Name);
		}
		
		public TheTrialsInstance TheTrialsInstance { get { return RALRENOR.GameModes.Trials.TheTrialsInstance.Instance; }}

		public override string ToString()
		{
			return this.TrialData.DevTitle + " " + (Seen?"":"!seen ") + (TrialComplete ? "complete:":(MatchResults.Count + "/" + TrialData.Matches.Count));
		}

		/// <summary>
		/// Gets the total number of stars earned from this trial instance
		/// </summary>
		public int StarsEarned
		{
			get
			{
				return MatchResults.Sum( mr => mr.Stars );
			}
		}

		/// <summary>
		/// Returns a fraction string of the earned stars and the total possible
		/// </summary>
		/// <value>The string.</value>
		public string StarsEarnedFractionString
		{
			get
			{
				return this.GetStarsEarnedFractionString( this.StarsEarned );
			}
		}

		/// <summary>
		/// Returns a fraction string of the earned stars and the total possible
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="startTrialStars">Start trial stars.</param>
		public string GetStarsEarnedFractionString( int startTrialStars )
		{
			return startTrialStars + "/" + TrialData.TotalStars;
		}
	}
}
