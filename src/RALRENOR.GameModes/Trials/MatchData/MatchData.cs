/*
 * Describes one trial match: map, mode data, shielded towers, AI spawn timing and rounds. Each
 * round pairs user and opponent PlayerData, and its card lookups pick a side by isAI, returning 0
 * for unknown cards. PlayerData keeps per-faction card maps with excluded cards removed and builds
 * starting decks lazily. CardInfo is parsed from a text line of a card name followed by prefixed
 * modifiers.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	public class MatchData
	{
		public                  Faction           Map;
		public                  int          UnlockLevel;
		public                  IMatchModeData     ModeData;
		public                  int[]              ShieldedTowers;
		public                  bool               AllowSwap;
		public                  float              AITimeBetweenSpawns;
		/// <summary>
		/// Read from the singleton on every access, so it is not stored per match.
		/// </summary>
		public TheTrialsData TheTrialsData => TheTrialsInstance.Instance.Data;

		public List<RoundData> Rounds;
	
		/// <summary>
		/// Requires at least one round. A user with zero factions or several factions gets to
		/// choose.
		/// </summary>
		public bool DoChooseFaction => Rounds[0].User.Factions.Length != 1;

		public override string ToString()
		{
			return typeof(MatchData).Name + ": " + Name;
		}
		
		public string Name       = "unknown";
		public float  Difficulty = 0.5f;

		public class RoundData
		{
			public                  PlayerData          User;
			public                  PlayerData          Opponent;
			public                  int                 OpponentIndex;

			private Dictionary<CardName, CardInfo> m_cardInfoMap;

			public float GetSpawnCost(CardName card, bool isAI)
			{
				var info = _getCardInfo(card, isAI);
				if (info != null)
					return info.SpawnCost;
				return 0;
			}

			public int GetMaxPopulation(CardName card, bool isAI)
			{
				var info = _getCardInfo(card, isAI);
				if (info != null)
					return info.MaxPopulation;
				return 0;
			}

			public int GetHealthDelta(CardName card, bool isAI)
			{
				var info = _getCardInfo(card, isAI);
				if (info != null)
					return info.HealthDelta;
				return 0;
			}

			/// <summary>
			/// Always reads the opponent's side.
			/// </summary>
			public float GetWeightMult(CardName card)
			{
				var info = _getCardInfo(card, true);
				if (info != null)
					return info.WeightMult;
				return 0;
			}

			private CardInfo _getCardInfo(CardName card, bool isAI)
			{
				// isAI selects the Opponent and otherwise the User.
				var hack = (isAI ? Opponent : User);
				var info = hack.GetCardInfo(card);
				return info;
			}

			public class PlayerData
			{
				public Faction[]                                 Factions;
				public List<CardName>                            ExcludedCards;

				public Dictionary<Faction, Dictionary<CardName, CardInfo>> CardMap;
			
				public float                                     MagicMult;
			
				private Dictionary<Faction, List<CardName>> m_deck;

				/// <summary>
				/// Fills the Human, Undead and Demon slots whatever the factions array holds. The
				/// dictionaries are stored by reference, so the removal of excluded cards below
				/// also changes the caller's maps.
				/// </summary>
				public PlayerData(Faction[] factions, Dictionary<CardName, CardInfo> humanCardMap, Dictionary<CardName, CardInfo> undeadCardMap, Dictionary<CardName, CardInfo> demonCardMap, float magicMult, List<CardName> excludedCards = null)
				{
					Factions = factions;

					CardMap                 = new Dictionary<Faction, Dictionary<CardName, CardInfo>>();
					CardMap[Faction.Human]  = humanCardMap;
					CardMap[Faction.Undead] = undeadCardMap;
					CardMap[Faction.Demon]  = demonCardMap;
					MagicMult               = magicMult;
					ExcludedCards           = excludedCards ?? new List<CardName>();
					_removeExcluded();
				}
			
				public PlayerData(Faction faction, Dictionary<CardName, CardInfo> cardMap, float magicMult, List<CardName> excludedCards = null)
				{
					Factions = new[] {faction};

					CardMap               = new Dictionary<Faction, Dictionary<CardName, CardInfo>>();
					CardMap[faction]      = cardMap;
					MagicMult             = magicMult;
					ExcludedCards         = excludedCards ?? new List<CardName>();
					_removeExcluded();
				}

				/// <summary>
				/// Returns Invalid when Factions is empty.
				/// </summary>
				public Faction FirstFaction => Factions.Length > 0 ? Factions[0] : Faction.Invalid;

				private void _removeExcluded()
				{
					// Removes every excluded card from every faction's map. Missing keys are
					// ignored by Dictionary.Remove.
					for (int i = 0; i < ExcludedCards.Count; i++)
					{
						CardName card = ExcludedCards[i];
						foreach (var kv in CardMap)
						{
							kv.Value.Remove(card);
						}
					}
				}

				public Dictionary<CardName, CardInfo> GetCardMap(Faction faction)
				{
					_checkInit();

					return CardMap[faction];
				}

				/// <summary>
				/// Searches the factions in dictionary order and returns the first match, or null
				/// when no faction has the card.
				/// </summary>
				public CardInfo GetCardInfo(CardName card)
				{
					_checkInit();
					foreach (var kv in CardMap)
					{
						CardInfo cardInfo;
						if (kv.Value.TryGetValue(card, out cardInfo))
						{
							return cardInfo;
						}
					}

					return null;
				}

				public List<CardName> GetStartingDeck(Faction faction)
				{
					_checkInit();
					return m_deck[faction];
				}

				/// <summary>
				/// Builds one deck per faction the first time it is needed. A deck that already
				/// exists is kept.
				/// </summary>
				private void _checkInit()
				{
					foreach (var x in CardMap)
					{
						Faction faction = x.Key;
						var map = x.Value;
						if (m_deck == null || m_deck.Count == 0)
						{
							m_deck = new Dictionary<Faction, List<CardName>>();
						}
						if (!m_deck.ContainsKey(x.Key))
						{
							// Only cards with CardData enter a deck. The CardInfo constructor
							// never sets CardData for FlagTower, so it is left out.
							m_deck[faction] = map.Where(kv2 => kv2.Value.CardData != null)
								.Select(c => c.Key).ToList();
							m_deck[faction].RemoveAll(c => ExcludedCards.Contains(c));
						}
					}
				}
			}
		
			[System.Serializable]
			public class CardInfo
			{
				public CardName     Card;
				public float         CostDelta;
				public int          PopDelta;
				public int          HealthDelta;
				[HideInInspector]
				public ChooserWidgetElementData CardData;
				public float WeightMult = 1f;

				/// <summary>
				/// True when any modifier favours the card: cheaper, more population, more health
				/// or a weight above 1.
				/// </summary>
				public bool IsBoosted => CostDelta < 0 || PopDelta > 0 || HealthDelta > 0 || WeightMult > 1;
				
				/// <summary>
				/// Example: a base cost of 5 with CostDelta -1 gives 4.
				/// </summary>
				public float SpawnCost => CardData.SpawnCost + CostDelta;
				public int   MaxPopulation => CardData.MaxPopulation + PopDelta;

				/// <summary>
				/// Example line "name c-1 r2 w1.5" sets CostDelta to -1, PopDelta to 2 and
				/// WeightMult to 1.5. Runs of spaces are dropped. The name lookup sits outside the
				/// try, so its errors are not wrapped.
				/// </summary>
				public CardInfo(string cardString)
				{
					var tmpSplit = cardString.Split(' ');
					var card = tmpSplit.Where(s => !s.IsNullOrWhitespace()).ToArray();
					string name = card[0];
					Card = AIUtil.GetCardName(name);
					if (Card != CardName.FlagTower)
						CardData = AIUtil.GetCardData(name);

					try
					{
					for (int i = 1; i < card.Length; i++)
					{
						char prefix = card[i][0];
						string rawInt = card[i].Substring(1);
						int value;
						// For "r1.5", TryParse fails and leaves 0, while float.Parse succeeds, so
						// PopDelta becomes 0. A non-numeric value makes float.Parse throw.
						int.TryParse(rawInt, out value);
						float valueF = float.Parse(rawInt, System.Globalization.CultureInfo.InvariantCulture);
						switch (prefix)
						{
							case 'c':                                                                                          CostDelta   = valueF;  break;
							case 'r':                                                                                          PopDelta    = value;   break;
							case 'h':                                                                                          HealthDelta = value;   break;
							case 'w':                                                                                          WeightMult  = valueF;  break;
							// An unknown prefix only logs, and parsing continues.
							default : Debug.LogError("don't know what this is:" + prefix); break;
						}
					}
					}
					catch
					{
						// Wraps any parse failure in an exception that shows the whole line.
						throw new System.Exception($"ERROR PARSING:\n\n{cardString}");
					}
				}
			
				public override string ToString()
				{
					return $"{Card} cost:{SpawnCost}";
				}
			}
		}
	}
}
