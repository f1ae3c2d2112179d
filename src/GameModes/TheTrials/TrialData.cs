/*
 * Editor-set configuration for one trial: its ordered matches, game mode, texts, AI tactics and
 * medal thresholds. Saved match results are tied to Matches by index, so reordering matches
 * changes which results belong to which match.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RALRENOR.AI;

namespace RALRENOR.GameModes.Trials
{
	public class TrialData
	{
		public List<MatchData> Matches = new List<MatchData>();

	    [TitleAttribute("")]
		public string DevTitle;
		public bool Enabled;
		public int ViewOrder;
		public GameMode GameMode;
		public int Chapter;
		public string Title;
		public AITacticsData TacticsData;
		public string FlavourText;
		public string RuleText;

		public int[] StarsForMedal;
		public string[] StarReqText;
		public string[] ResultText;
		private const int STARS_PER_MATCH = 3;

		public TrialData()
		{
			Title = DevTitle = "unknown";
		}

		/// <summary>
		/// Builds a disabled placeholder with the given number of blank matches, as used when
		/// merging saves that hold more trials than the data.
		/// </summary>
		public TrialData(int numMatches)
		{
			Title = DevTitle = "unknown";
			Enabled = false;
			for (int m = 0; m < numMatches; m++)
			{
				Matches.Add(new MatchData());
			}
		}

		public int TotalStars
		{
			// Three stars per match, so a trial with 4 matches has 12 stars in total.
			get { return Matches.Count * STARS_PER_MATCH; }
		}

		//returns -1 for no medal
		public int GetEarnedMedalIndex(int stars)
		{
			// Keeps the highest index whose threshold is met, so thresholds need not be sorted.
			// With StarsForMedal {3,6,9}, 7 stars gives 1 and 2 stars gives -1. StarsForMedal must
			// not be null.
			int earnedMedal = -1;

			for (int m = 0; m < StarsForMedal.Length; m ++)
			{
				int medalStarsRequirement = StarsForMedal[m];
				if (stars >= medalStarsRequirement)
					earnedMedal = System.Math.Max(earnedMedal, m);
			}
			return earnedMedal;
		}

		public override string ToString()
		{
			// TheTrialsData's inspector list labels each element with this title.
			return DevTitle;
		}
	}
}
