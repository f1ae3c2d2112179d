/*
 * Implements IMatchSettings for one trial match given by MatchData. It picks the game mode class
 * from the owning trial's GameMode. Deck setup, the opponent, AI setup, mana multipliers and
 * locked cards all come from the round data for the GameManager's current round. When the match
 * ends, it computes stars and records a MatchResult in the global TheTrialsInstance. The trial is
 * looked up through TheTrialsInstance.Instance on each access, so that instance must exist and
 * contain MatchData before construction.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using RALRENOR.AI;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	public class TheTrialsMatchSettings : IMatchSettings
	{
		/// <summary>
		/// Sentinel for AITimeBetweenSpawns. The exact != comparison means only the value -1 keeps
		/// the AI's own spawn timing.
		/// </summary>
		private const float NO_TIME_BETWEEN_SPAWNS = -1f;
		public MatchData MatchData;
		public IGameModeInstance GameModeInstance { get; private set; }

		#region upwards dependencies
		public static TheTrialsInstance TheTrialsInstance
		{
			get { return TheTrialsInstance.Instance; }
		}

		public TrialInstance TrialInstance
		{
			// This scans all trials again on each access. It returns null if no trial contains
			// MatchData, and then ModeData, TacticsData and the factory throw.
			get { return TheTrialsInstance.GetTrialInstance(MatchData); }
		}

		#endregion

		public GameModeData ModeData
		{
			get { return TrialInstance.GameModeData; }
		}

		public bool HasAI
		{
			get { return true; }
			set { throw new NotImplementedException(); }
		}

		public bool EvictLoser
		{
			get { return false; }
		}

		public bool SpawnAIAtChooseFaction
		{
			get { return true; }
		}

		public InitialScrollOptions InitialScrollOptions
		{
			get { return InitialScrollOptions.ShowManually; }
		}

		public TheTrialsMatchSettings([NotNull] MatchData matchData)
		{
			if (matchData == null) throw new ArgumentNullException("matchData");
		    this.MatchData = matchData;
		    GameModeInstance = _gameModeInstanceFactory(matchData);
		}

		/// <summary>
		/// Builds a fresh game mode object, so no mode state carries over from the previous
		/// attempt.
		/// </summary>
		public void Restart()
		{
			GameModeInstance = _gameModeInstanceFactory(MatchData);
		}

		private IGameModeInstance _gameModeInstanceFactory(MatchData matchData)
		{
			// A GameMode value not listed here throws ArgumentOutOfRangeException.
			switch ( TrialInstance.TrialData.GameMode)
			{
				case GameMode.War:
					return new WarGameMode(matchData);
				case GameMode.FirstToFall:
					return new FirstToFallGameMode(matchData);
				case GameMode.OrderlyDestruction:
					return new OrderlyDestructionGameMode(matchData);
				case GameMode.KillTheKing:
					return new KillTheKingGameMode(matchData);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		public void SetCards(ChooserWidget chooserWidget, Faction faction)
		{
			MatchData.RoundData.PlayerData user = RoundData.User;
			CommonData commonData = GameplayDataManager.Instance.Data;
			var startingDeck = user.GetStartingDeck(faction);
			var startingElements =
				startingDeck.Select((c) => commonData.GetCardByName(c).Data).ToList();
			var excludedElements =
				user.ExcludedCards.Select((c) => commonData.GetCardByName(c).Data).ToList();

			 RALRENORDebug.Trace("setting user deck to:"+StringUtil.ToCSV(startingDeck));
			// A non-empty starting deck for the faction is used directly. Otherwise, a user
			// restricted to exactly one faction gets that faction's deck merged with the reserves.
			// In any other case the widget's current deck is left as it is.
			if (startingDeck.Count > 0)
			{
				var deck = CardList.Create(startingDeck, commonData);
				chooserWidget.SwitchDeck(deck, null, null, true);
			}
			else if(user.Factions.Length == 1)
			{
				var repository = DeckRepository.Instance;
				var deck = CardList.Merge(repository.GetCardList(user.Factions[0]), repository.ReservesCardList);
				chooserWidget.SwitchDeck(deck, null, null, true);
			}

			// An empty starting list is passed as null rather than as an empty list.
			if (startingElements.Count == 0)
				startingElements = null;
			chooserWidget.FilterCurrentDeck(startingElements, excludedElements);
		}

		public CardList CreateSwapCardList(Faction faction)
		{
			MatchData.RoundData.PlayerData user = RoundData.User;
			CommonData commonData = GameplayDataManager.Instance.Data;
			var startingDeck = user.GetStartingDeck(faction);
			if (startingDeck.Count == 0)
			{
				// With no starting deck, the swap list is a clone of the reserves list.
				return UnityEngine.Object.Instantiate(DeckRepository.Instance.ReservesCardList);
			}
			
			CardList mainDeck = DeckRepository.Instance.GetCardList(faction);
			CardList reserveDeck = DeckRepository.Instance.ReservesCardList;
			var deckNames = new System.Collections.Generic.List<CardName>();
			deckNames.AddRange(mainDeck.GetAllCardNames());
			deckNames.AddRange(reserveDeck.GetAllCardNames());
			// Otherwise the swap list is the faction deck plus the reserves, minus every card
			// already in the starting deck. For example, main {A,B,C}, reserves {D} and starting
			// {A,D} give {B,C}.
			deckNames.RemoveAll((c) => startingDeck.Contains(c));
			var deck = CardList.Create(deckNames, commonData);
			return deck;
		}

		public void SetupAI(AIPlayer aiPlayer)
		{
			// The opponent always plays its first faction, so Factions must be non-empty.
			var startingDeck = RoundData.Opponent.GetStartingDeck(RoundData.Opponent.Factions[0]);
			RALRENORDebug.Trace("setting opponent deck to:"+StringUtil.ToCSV(startingDeck));
			aiPlayer.Init(RoundData.Opponent.Factions[0], MatchData.Difficulty, startingDeck);

			if(MatchData.AITimeBetweenSpawns!=NO_TIME_BETWEEN_SPAWNS)
			{
				var difficultyInfo = aiPlayer.DifficultyInfo;
				// Setting the min and max to the same value makes the AI's spawn delay fixed.
				difficultyInfo.MaxTimeBeforeSpawning = difficultyInfo.MinTimeBeforeSpawning = MatchData.AITimeBetweenSpawns;
			}
			
		}

		public TrialOpponents.Opponent GetOpponent()
		{
			int oppIndex = RoundData.OpponentIndex;
			// An out-of-range OpponentIndex throws here, in the trace call, before the lookup is
			// returned.
			RALRENORDebug.Trace("getting opponent:{0}/{1}", oppIndex, _getOpponentData(oppIndex).Mask);
			return _getOpponentData(oppIndex);
		}

		private static TrialOpponents.Opponent _getOpponentData(int oppIndex)
		{
			return TheTrialsInstance.Data.Opponents.Opponents[oppIndex];
		}

		public bool IsUserFactionEnabled(Faction faction)
		{
			Faction[] factions = RoundData.User.Factions;
			// An empty faction list means every faction is allowed.
			return factions.Length == 0 || factions.Contains(faction);
		}

		public float UserMagicMult
		{
			get { return RoundData.User.MagicMult; }
		}

		public float OppMagicMult
		{
			get { return RoundData.Opponent.MagicMult; }
		}


		public ICardInfoProvider CreateCardInfoGetter()
		{
			return new TrialCardInfoProvider(this);
		}

		public void OnMatchOver(MatchResults results)
		{
			bool won = results.Result == RALRENOR.MatchResult.Win;
			int seconds = results.RoundNumber;
			// Stars are computed only for a win, using RoundNumber for the round condition. A loss
			// records 0 stars, and the stored time is CompletedSeconds.
			int starCount = won ? CalculateStars(TrialInstance.GameModeData, results.Seat0Score, results.Seat1Score, seconds) : 0;

			MatchResult matchInfo = new MatchResult(MatchData, results.Seat0Score, results.Seat1Score, starCount, results.CompletedSeconds);

			TheTrialsInstance.AddMatchResult(matchInfo);
		}

		public static int CalculateStars(GameModeData gameModeData, int userScore, int oppScore, int roundNumber)
		{
			// Tiers are checked from 3 stars down to 1, and the first condition met wins, so
			// StarConditionCount needs at least three entries. StrongholdsDiff with counts {1,2,3}
			// and a score of 5 to 2 gives diff 3, which is 3 stars. Round with counts {5,3,2} at
			// round 1 gives 2 ≤ 2, which is also 3 stars.
			for (int starNumGoalIdx = 2; starNumGoalIdx >= 0; starNumGoalIdx--)
			{
				int starCount = gameModeData.StarConditionCount[starNumGoalIdx];
				switch (gameModeData.StarCondition)
				{
					case GameModeData.StarConditionE.StrongholdsDiff:
						if (userScore - oppScore >= starCount)
							return starNumGoalIdx+1;
						break;
					case GameModeData.StarConditionE.StrongholdsLost:
						if (oppScore <= starCount)
							return starNumGoalIdx+1;
						break;
					case GameModeData.StarConditionE.Round:
						if (roundNumber + 1 <= starCount)
							return starNumGoalIdx+1;
						break;
				
				}
			}
			// Reached when no tier is met or the condition is unhandled. It logs an error and
			// returns 1, so this method never returns fewer than one star.
			RALRENORLog.Error("problem calculating stars for mode:{0} condition:{1} count:{2}", gameModeData.GameMode, gameModeData.StarCondition, gameModeData.StarConditionCount);
			return 1;
		}

		public MatchData.RoundData RoundData
		{
			get
			{
				// Re-read on each access, so every per-round value follows the GameManager's
				// current round.
				MatchData.RoundData roundData = MatchData.Rounds.ItemClamped(RALRENOR.Net.GameManager.Instance.RoundNumber);
				return roundData;
			}
		}

		public bool DoArenaLoad { get; set; }

		public bool DoChooseFaction
		{
			get { return MatchData.DoChooseFaction; }
		}

		public bool AllowSwap
		{
			get { return MatchData.AllowSwap; }
		}

		public AITacticsData TacticsData
		{
			get { return TrialInstance.TrialData.TacticsData; }
		}

		public bool IsLocked(CardName cardName)
		{
			// A card is locked when it is in the current round user's ExcludedCards.
			return RoundData.User.ExcludedCards.Contains(cardName);
		}
	}
}
