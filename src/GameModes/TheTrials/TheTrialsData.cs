/*
 * An editor-created asset holding the trials configuration: table names, prefabs, shield fade
 * time, king-related settings, medal sprites, opponents, and the ordered Trials list. A trial's
 * position in Trials is its index everywhere else, including saved progress.
 */
using System.Collections.Generic;
using RALRENOR.AI;
using UnityEngine;
using Sirenix.OdinInspector;

namespace RALRENOR.GameModes.Trials
{
	[CreateAssetMenu(menuName = "RALRENOR/GameModes/Trial/TheTrialsData")]
	public class TheTrialsData : SerializedScriptableObject
	{
		public static string TRIALS_TABLE_NAME;
		public static string TRIAL_MATCH_TABLE;
		public DeckRepositorySO DeckRepository;
		public string TrialsTableName = "Trials";
		public string TrialsMatchesName = "TrialMatches";
		public FactionInfoList FactionInfo;
		public GameObject OrderlyDestructionNumberPrefab;
		public GameObject KingRevealedPrefab;
		public GameObject NoKingPrefab;
		/// <summary>
		/// The number of seconds the shield effect takes to go from 0 to 1. ShieldManager divides
		/// by it every frame.
		/// </summary>
		public float ShieldFadeInTime = 2f;
		public bool KingAlwaysSwitch;
		public float KingTowerHealthSwitch = 0.5f;
		public List<Sprite> Medals;
		public List<Sprite> MedalFills;
		public Sprite ManaBoostedSprite;
		public Sprite LockSprite;
		public TrialOpponents Opponents;

		[ListDrawerSettings(ShowIndexLabels = true, ListElementLabelName = "ToString")]
		public List<TrialData> Trials;

		public int TrialsCount
		{
			// Returns 0 when the list is null, so callers can loop without a null check.
			get { return Trials == null ? 0 : Trials.Count; }
		}

		public TrialData GetTrialData(int trialIndex)
		{
			// An index at or past the end returns null instead of throwing. A negative index or a
			// null Trials list still throws.
			if (trialIndex >= Trials.Count)
				return null;
			return Trials[trialIndex];
		}
	}
}
