using System;
using FullSerializer;
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	/// <summary>
	/// Stores data about match result
	/// </summary>
	[Serializable]
	public class MatchResult
	{
		[fsIgnore] public MatchData MatchData;
			
		/// <summary>
		/// Score holds two entries: index 0 is the user's score and index 1 the opponent's.
		/// </summary>
		public const int    USER_SCORE_INDEX = 0;
		public const int    OPPONENT_SCORE_INDEX = 1;
		public       int[]  Score;
		public       int    Stars;
		public       int    T; // seconds completed

		[fsIgnore] public int UserScore => Score[USER_SCORE_INDEX];
		[fsIgnore] public int OppScore => Score[OPPONENT_SCORE_INDEX];

		[fsIgnore]
		public TrialInstance TrialInstance => TheTrialsInstance.GetTrialInstance(MatchData);

		public MatchResult(MatchData matchData, int userScore, int oppScore, int stars, float secondsCompleted)
		{
			MatchData = matchData;
			Score = new[]{userScore, oppScore};
			Stars = stars;
			// Stored as whole seconds with the fraction dropped. For example, 95.8 becomes 95.
			T = (int)secondsCompleted;
		}

		/// <summary>
		/// Any nonzero star count counts as a win.
		/// </summary>
		public bool IsWin => Stars != 0;

		/// <summary>
		/// Merges two results taking the best of the results
		/// </summary>
		public static MatchResult Merge([NotNull]MatchResult m1, [NotNull]MatchResult m2)
		{
			if (m1 == null) throw new ArgumentNullException("m1");
			if (m2 == null) throw new ArgumentNullException("m2");
				
			// check stars first
			MatchResult tmpResult = null;
			// The result with more stars is copied whole. The remaining rules apply only when the
			// star counts are equal.
			if (m1.Stars > m2.Stars) tmpResult = m1;
			if (m2.Stars > m1.Stars) tmpResult = m2;
			if (tmpResult != null)
			{
				return new MatchResult(tmpResult.MatchData, tmpResult.UserScore, tmpResult.OppScore, tmpResult.Stars, tmpResult.T);
			}
				
			int[] newScore = new[] {m1.Score[USER_SCORE_INDEX], m1.Score[OPPONENT_SCORE_INDEX]}; // user score, opp score
			// A higher user score brings its own opponent score along with it. On a tie, the lower
			// opponent score is kept.
			if (m2.Score[USER_SCORE_INDEX] > m1.Score[USER_SCORE_INDEX])
			{
				newScore[USER_SCORE_INDEX] = m2.Score[USER_SCORE_INDEX];
				newScore[OPPONENT_SCORE_INDEX] = m2.Score[OPPONENT_SCORE_INDEX];
			}
			else if (newScore[USER_SCORE_INDEX] == m2.Score[USER_SCORE_INDEX])
			{
				// they had the same amount of towers - check the towers they have left though to see if there is an improvement
				newScore[OPPONENT_SCORE_INDEX] = Math.Min(m1.Score[OPPONENT_SCORE_INDEX], m2.Score[OPPONENT_SCORE_INDEX]);
			}
			int newStars = Math.Max(m1.Stars, m2.Stars);
			// Takes the lower time, but a zero is treated as unset. For example, 80 and 95 give
			// 80, while 0 and 95 give 95.
			float newSecondsCompleted = Math.Min(m1.T, m2.T);
			if (newSecondsCompleted == 0)
				newSecondsCompleted = Mathf.Max(m1.T, m2.T);
			
			// The merged result always keeps m1's MatchData.
			return new MatchResult(m1.MatchData, newScore[USER_SCORE_INDEX], newScore[OPPONENT_SCORE_INDEX], newStars, newSecondsCompleted);
		}

		TheTrialsInstance TheTrialsInstance => Trials.TheTrialsInstance.Instance;
	}
}
