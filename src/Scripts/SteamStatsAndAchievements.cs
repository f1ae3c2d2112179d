/*
 * Keeps a local cache of the player's Steam stats and achievements, syncs it with Steam's
 * user-stats API, and serves as both the store and the query object handed to AchievementManager
 * in OnEnable. OnEnable binds stat ids to cached stat objects, registers the Steam callbacks and
 * builds one Achievement record per mapped Steam id. Update requests stats, and the received
 * callback loads them and marks the cache valid only when the stored version stat equals
 * k_ExpectedStatVersion; until then interface reads and writes are refused. Once valid, each frame
 * merges polled stats, checks unearned achievements once a second, pushes changed values with
 * SetStat and uploads with StoreStats on a 360-second cooldown, which an unlock or SuggestWriteOut
 * can cut short.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR.Achievement.StorageImpl
{
	/// <summary>
	/// Implements both interfaces on one component so the same instance can be passed to
	/// AchievementManager.Create as storage and as query.
	/// </summary>
	class SteamStatsAndAchievements : MonoBehaviour, IStatStorage, IStatQuery
	{
		/// <summary>
		/// Prepended to every log message here except the one in _evaluateAchievements.
		/// </summary>
		private const string k_LogPrefix = "#achievements# ";

		// Enforce a 1-to-1 correspondence between local and steam achievements.
		private enum ESteamAchievementId  // (Note: "ESteamAchievementId" is overly tedious to say but it disambiguates between "SteamAchievementId" and "AchievementIds")
		{
			// vvv IMPORTANT: Keep mapping (below) in sync! vvv
			SOLDIER_OF_THE_KINGDOM,
			/// <summary>
			/// Each member name is sent verbatim to Steam as the achievement API name through
			/// _getApiName, and it is matched against callback names in _onUserAchievementStored,
			/// so renaming a member changes which Steam achievement it refers to.
			/// </summary>
			COMMANDER_OF_THE_KINGDOM,
			MINION_OF_THE_RESTLESS,
			MASTER_OF_THE_RESTLESS,
			GRUNT_OF_THE_GOVERNANCE,
			WARLORD_OF_THE_GOVERNANCE,
			SERF_OF_THE_WORLD,
			PROTECTOR_OF_THE_WORLD,
			DWELLER_OF_THE_NETHERREALM,
			DOMINATOR_OF_THE_NETHERREALM,
			PEASANT_OF_THE_DOMAIN,
			HIGH_LORD_OF_THE_DOMAIN,
			ROOKIE,
			EXPERT,
			MASTER,
			CHAMPION_RISING,
			A_NEW_DAY_A_NEW_MASK,
			A_NEW_GOD,
			LONG_LIVE_THE_GOD_KING,
			FIND_HIM,
			NO_SPACE_IS_SAFE,
			ALL_ACCORDING_TO_PLAN,
			EVERYONE_IN_A_LINE,
			THROUGH_FIRE_AND_ICE,
			THE_GOD_KING_IS_ETERNAL,
			HANGING_OUT_WITH_THE_GUYS,
			GETTING_COMFORTABLE,
			NOWHERE_ELSE_TO_GO,
			PASS_THE_POPCORN,
			NUMBER_ONE_FANBOI,
			LIKE_THE_FIST_OF_AN_ANGRY_GOD,
			SEE_YOUR_ENEMIES_DRIVEN_BEFORE_YOU,
			ON_THE_EDGE_OF_A_KNIFE,
			HONORARY_MEMBER_OF_THE_BROTHERHOOD,
			DEATH_BY_A_THOUSAND_CUTS,
			AN_UNDYING_HORDE,
			BEARLY_A_PROBLEM,
			VICTORY_FROM_ABOVE,
			ZAP,
			MORE_MANA,
			ACUPUNCTURED,
			YOU_ARE_ALREADY_DEFEATED,
			// ^^^ IMPORTANT: Keep mapping (below) in sync! ^^^
		}

		/// <summary>
		/// The value the stored "Version" stat must hold before the cached stats are accepted. A
		/// lower stored value triggers a single reset in _onUserStatsReceived. A higher value
		/// leaves the stats invalid.
		/// </summary>
		private const int k_ExpectedStatVersion = -998;

		// Cross demographic mapping for the unified set of Achievement Ids (used for presentation) vs
		//   the unique set of "ESteamAchievementId" Ids (supported by Steam).
		private static readonly SortedList<ESteamAchievementId, EAchievementId> s_AchievementIdMap = new SortedList<ESteamAchievementId, EAchievementId>
		{
			// vvv IMPORTANT: Keep up to date! vvv
			{ ESteamAchievementId.SOLDIER_OF_THE_KINGDOM, EAchievementId.SoldierOfTheKingdom },
			{ ESteamAchievementId.COMMANDER_OF_THE_KINGDOM, EAchievementId.CommanderOfTheKingdom },
			{ ESteamAchievementId.MINION_OF_THE_RESTLESS, EAchievementId.MinionOfTheRestless },
			{ ESteamAchievementId.MASTER_OF_THE_RESTLESS, EAchievementId.MasterOfTheRestless },
			{ ESteamAchievementId.GRUNT_OF_THE_GOVERNANCE, EAchievementId.GruntOfTheGovernance },
			{ ESteamAchievementId.WARLORD_OF_THE_GOVERNANCE, EAchievementId.WarlordOfTheGovernance },
			{ ESteamAchievementId.SERF_OF_THE_WORLD, EAchievementId.SerfOfTheWorld },
			{ ESteamAchievementId.PROTECTOR_OF_THE_WORLD, EAchievementId.ProtectorOfTheWorld },
			{ ESteamAchievementId.DWELLER_OF_THE_NETHERREALM, EAchievementId.DwellerOfTheNetherrealm },
			{ ESteamAchievementId.DOMINATOR_OF_THE_NETHERREALM, EAchievementId.DominatorOfTheNetherrealm },
			{ ESteamAchievementId.PEASANT_OF_THE_DOMAIN, EAchievementId.PeasantOfTheDomain },
			{ ESteamAchievementId.HIGH_LORD_OF_THE_DOMAIN, EAchievementId.HighLordOfTheDomain },
			{ ESteamAchievementId.ROOKIE, EAchievementId.Rookie },
			{ ESteamAchievementId.EXPERT, EAchievementId.Expert },
			{ ESteamAchievementId.MASTER, EAchievementId.Master },
			{ ESteamAchievementId.CHAMPION_RISING, EAchievementId.ChampionRising },
			{ ESteamAchievementId.A_NEW_GOD, EAchievementId.ANewGod },
			{ ESteamAchievementId.LONG_LIVE_THE_GOD_KING, EAchievementId.LongLiveTheGodKing },
			{ ESteamAchievementId.FIND_HIM, EAchievementId.FindHim },
			{ ESteamAchievementId.NO_SPACE_IS_SAFE, EAchievementId.NoSpaceIsSafe },
			{ ESteamAchievementId.ALL_ACCORDING_TO_PLAN, EAchievementId.AllAccordingToPlan },
			{ ESteamAchievementId.EVERYONE_IN_A_LINE, EAchievementId.EveryoneInALine },
			{ ESteamAchievementId.THROUGH_FIRE_AND_ICE, EAchievementId.ThroughFireAndIce },
			{ ESteamAchievementId.THE_GOD_KING_IS_ETERNAL, EAchievementId.TheGodKingIsEternal },
			{ ESteamAchievementId.A_NEW_DAY_A_NEW_MASK, EAchievementId.ChangeYourFace },
			{ ESteamAchievementId.HANGING_OUT_WITH_THE_GUYS, EAchievementId.HangingOutWithTheGuys },
			{ ESteamAchievementId.GETTING_COMFORTABLE, EAchievementId.GettingComfortable },
			{ ESteamAchievementId.NOWHERE_ELSE_TO_GO, EAchievementId.NowhereElseToGo },
			{ ESteamAchievementId.PASS_THE_POPCORN, EAchievementId.PassThePopcorn },
			{ ESteamAchievementId.NUMBER_ONE_FANBOI, EAchievementId.NumberOneFanboi },
			{ ESteamAchievementId.LIKE_THE_FIST_OF_AN_ANGRY_GOD, EAchievementId.LikeTheFistOfAnAngryGod },
			{ ESteamAchievementId.SEE_YOUR_ENEMIES_DRIVEN_BEFORE_YOU, EAchievementId.SeeYourEnemiesDrivenBeforeYou },
			{ ESteamAchievementId.ON_THE_EDGE_OF_A_KNIFE, EAchievementId.OnTheEdgeOfAKnife },
			{ ESteamAchievementId.HONORARY_MEMBER_OF_THE_BROTHERHOOD, EAchievementId.HonoraryMemberOfTheBrotherhood },
			{ ESteamAchievementId.DEATH_BY_A_THOUSAND_CUTS, EAchievementId.DeathByAThousandCuts },
			{ ESteamAchievementId.AN_UNDYING_HORDE, EAchievementId.AnUndyingHorde },
			{ ESteamAchievementId.BEARLY_A_PROBLEM, EAchievementId.BearlyAProblem },
			{ ESteamAchievementId.VICTORY_FROM_ABOVE, EAchievementId.VictoryFromAbove },
			{ ESteamAchievementId.ZAP, EAchievementId.Zap },
			{ ESteamAchievementId.MORE_MANA, EAchievementId.MoreMana },
			{ ESteamAchievementId.ACUPUNCTURED, EAchievementId.Acupunctured },
			{ ESteamAchievementId.YOU_ARE_ALREADY_DEFEATED, EAchievementId.YouAreAlreadyDefeated },
			// ^^^ IMPORTANT: Keep up to date! ^^^
		};

		/// <summary>
		/// Cached state of one Steam achievement, filled by _loadAchievements and flipped to
		/// achieved by _setAchieved or by that load.
		/// </summary>
		private class Achievement
		{
			/// <summary>
			/// Readonly, so it is the fixed key by which _getAchievementFor finds this record.
			/// </summary>
			public readonly ESteamAchievementId AchievementId;
			public string Name;
			public string Description;
			public bool IsAchieved;

			public Achievement(ESteamAchievementId achievementId)
			{
				AchievementId = achievementId;
				Name = string.Empty;
				Description = string.Empty;
				IsAchieved = false;
			}
		}

		/// <summary>
		/// Pairs a Steam stat API name with a cached value. The name string must match the stat
		/// defined on Steam, because _setStats and _loadStats pass it straight through.
		/// </summary>
		private class PersistedStat
		{
			public readonly string ApiName;

			public PersistedStat(string apiName)
			{
				ApiName = apiName;
			}

		}

		private class PersistedIntStat : PersistedStat
		{
			/// <summary>
			/// Public field so _loadStats can pass it directly as the out target of
			/// SteamUserStats.GetStat.
			/// </summary>
			public int Value;

			public PersistedIntStat(string apiName) : base(apiName)
			{
				Value = 0;
			}
		}

		// IMPORTANT: Keep in sync with binding code!
		private readonly PersistedIntStat m_numHumanMatches = new PersistedIntStat("humanMatches");
		private readonly PersistedIntStat m_numUndeadMatches = new PersistedIntStat("undeadMatches");
		private readonly PersistedIntStat m_numDemonMatches = new PersistedIntStat("demonMatches");
		private readonly PersistedIntStat m_numCastleGroundsMatches = new PersistedIntStat("castleGroundsMatches");
		private readonly PersistedIntStat m_numNetherrealmMatches = new PersistedIntStat("netherrealmMatches");
		private readonly PersistedIntStat m_numVoidTempleMatches = new PersistedIntStat("voidTempleMatches");
		private readonly PersistedIntStat m_numMatchesWon = new PersistedIntStat("matchesWon");
		private readonly PersistedIntStat m_numMatchesLost = new PersistedIntStat("matchesLost");
		private readonly PersistedIntStat m_numMatchesSpectated = new PersistedIntStat("matchesSpectated");
		private readonly PersistedIntStat m_numMatchesWonByForfeit = new PersistedIntStat("matchesWonByForfeit");
		private readonly PersistedIntStat m_numMaskChanges = new PersistedIntStat("numMaskChanges");

		private readonly PersistedIntStat m_numDominationVictories = new PersistedIntStat("dominationVictories");
		private readonly PersistedIntStat m_bestArenaScore = new PersistedIntStat("bestArenaScore");
		private readonly PersistedIntStat m_numMarginalVictories = new PersistedIntStat("marginalVictories");
		private readonly PersistedIntStat m_numBombersUsed = new PersistedIntStat("bombersUsed");
		private readonly PersistedIntStat m_maxBehemothKills = new PersistedIntStat("maxBehemothKills");
		private readonly PersistedIntStat m_numLightningTrapKills = new PersistedIntStat("lightningTrapKills");
		private readonly PersistedIntStat m_catalystManaAcquired = new PersistedIntStat("catalystMana");
		private readonly PersistedIntStat m_maxAcupunctured = new PersistedIntStat("maxAcupunctured");
		private readonly PersistedIntStat m_maxStasisKills = new PersistedIntStat("maxStasisKills");
		private readonly PersistedIntStat m_playerLevel = new PersistedIntStat("playerLevel");

		private readonly PersistedIntStat m_trialsWarCh1MatchesCompleted = new PersistedIntStat("trialsWarCh1MatchesCompleted");
		private readonly PersistedIntStat m_trialsWarCh1StarsGained = new PersistedIntStat("trialsWarCh1StarsGained");
		private readonly PersistedIntStat m_trialsKillTheKingCh1MatchesCompleted = new PersistedIntStat("trialsKillTheKingCh1MatchesCompleted");
		private readonly PersistedIntStat m_trialsKillTheKingCh1StarsGained = new PersistedIntStat("trialsKillTheKingCh1StarsGained");
		private readonly PersistedIntStat m_trialsOrderlyDestructionCh1MatchesCompleted = new PersistedIntStat("trialsOrderlyDestructionCh1MatchesCompleted");
		private readonly PersistedIntStat m_trialsOrderlyDestructionCh1StarsGained = new PersistedIntStat("trialsOrderlyDestructionCh1StarsGained");
		private readonly PersistedIntStat m_trialsWarCh2MatchesCompleted = new PersistedIntStat("trialsWarCh2MatchesCompleted");
		private readonly PersistedIntStat m_trialsWarCh2StarsGained = new PersistedIntStat("trialsWarCh2StarsGained");

		/// <summary>
		/// Built by _initBindings only when OnEnable finds Steam initialized; otherwise it stays
		/// null. The m_statsValid checks in front of every use keep that null from being read,
		/// since the flag can only become true after OnEnable has run fully.
		/// </summary>
		private SortedList<EStatId, PersistedIntStat> m_statDict;

		/// <summary>
		/// Kept out of m_statDict, so the interface methods and polled updates never touch it.
		/// _setStats and _loadStats read and write it separately.
		/// </summary>
		private readonly PersistedIntStat m_statVersion = new PersistedIntStat("Version");

		/// <summary>
		/// The achievement check runs at most once per second of unscaled time.
		/// </summary>
		private const float k_achievementCheckPeriodSeconds = 1.0f;
		/// <summary>
		/// Normal cooldown between uploads to Steam, in seconds. _setAchieved and SuggestWriteOut
		/// can zero it early.
		/// </summary>
		private const float k_storeStatsPeriod = 360.0f;

		/// <summary>
		/// Maps each EStatId to its cached stat object. An id missing here makes SetStat and
		/// TryGetStat log "Unhandled stat" and ignore it. Two entries pointing at the same object
		/// would make those ids share one value.
		/// </summary>
		private void _initBindings()
		{
			// IMPORTANT: Keep in sync with member declarations!
			this.m_statDict = new SortedList<EStatId, PersistedIntStat>
				{
					{ EStatId.humanMatches, this.m_numHumanMatches },
					{ EStatId.undeadMatches, this.m_numUndeadMatches },
					{ EStatId.demonMatches, this.m_numDemonMatches },
					{ EStatId.castleGroundsMatches, this.m_numCastleGroundsMatches },
					{ EStatId.netherrealmMatches, this.m_numNetherrealmMatches },
					{ EStatId.voidTempleMatches, this.m_numVoidTempleMatches },
					{ EStatId.matchesWon, this.m_numMatchesWon },
					{ EStatId.matchesLost, this.m_numMatchesLost },
					{ EStatId.matchesSpectated, this.m_numMatchesSpectated },
					{ EStatId.matchesWonByForfeit, this.m_numMatchesWonByForfeit },
					{ EStatId.maskChanges, this.m_numMaskChanges },
					{ EStatId.dominationVictories, this.m_numDominationVictories },
					{ EStatId.bestArenaScore, this.m_bestArenaScore },
					{ EStatId.marginalVictories, this.m_numMarginalVictories },
					{ EStatId.bombersUsed, this.m_numBombersUsed },
					{ EStatId.maxBehemothKills, this.m_maxBehemothKills },
					{ EStatId.lightningTrapKills, this.m_numLightningTrapKills },
					{ EStatId.catalystManaAcquired, this.m_catalystManaAcquired },
					{ EStatId.mostKilledBySpikeTrap, this.m_maxAcupunctured },
					{ EStatId.maxStasisKills, this.m_maxStasisKills },
					{ EStatId.playerLevel, this.m_playerLevel },
					{ EStatId.trialsWarCh1MatchesCompleted, this.m_trialsWarCh1MatchesCompleted },
					{ EStatId.trialsWarCh1StarsGained, this.m_trialsWarCh1StarsGained },
					{ EStatId.trialsKillTheKingCh1MatchesCompleted, this.m_trialsKillTheKingCh1MatchesCompleted },
					{ EStatId.trialsKillTheKingCh1StarsGained, this.m_trialsKillTheKingCh1StarsGained },
					{ EStatId.trialsOrderlyDestructionCh1MatchesCompleted, this.m_trialsOrderlyDestructionCh1MatchesCompleted },
					{ EStatId.trialsOrderlyDestructionCh1StarsGained, this.m_trialsOrderlyDestructionCh1StarsGained },
					{ EStatId.trialsWarCh2MatchesCompleted, this.m_trialsWarCh2MatchesCompleted },
					{ EStatId.trialsWarCh2StarsGained, this.m_trialsWarCh2StarsGained },
				};
		}

		// IStatStorage Interface.
		void IStatStorage.SetStat(EStatId statId, int value)
		{
			// Rejects writes until the Steam stats have loaded with a matching version, so a value
			// set earlier cannot be overwritten by the load.
			if (!this.m_statsValid)
			{
				RALRENORLog.Error($"{k_LogPrefix}Cannot set stats: not ready.");
				return;
			}

			PersistedIntStat stat;
			if (this.m_statDict.TryGetValue(statId, out stat))
			{
				stat.Value = value;
			}
			else
			{
				RALRENORLog.Error($"{k_LogPrefix}Unhandled stat: {statId}.");
			}

			// Set even for an unhandled id, so Update re-sends every cached stat on the next
			// frame.
			this.m_shouldUpdateStatsInSteamDb = true;
		}

		/// <summary>
		/// Reads, adds and writes through the interfaces, so it does nothing (apart from
		/// TryGetStat's error log) while stats are invalid or the id is unbound. Example: stored 4,
		/// increment 1, the new value is 5.
		/// </summary>
		void IStatStorage.IncrementCounter(EStatId statId, int increment)
		{
			int currentValue;
			if (((IStatQuery)this).TryGetStat(statId, out currentValue))
			{
				((IStatStorage)this).SetStat(statId, currentValue + increment);
			}
		}

		/// <summary>
		/// Keeps the larger of the stored and given values, for best-of stats. Example: stored 12,
		/// value 9, and 12 is written back, which still flags a Steam update.
		/// </summary>
		void IStatStorage.SetIfIncrement(EStatId statId, int value)
		{
			int currentValue;
			if (((IStatQuery)this).TryGetStat(statId, out currentValue))
			{
				((IStatStorage)this).SetStat(statId, Math.Max(currentValue, value));
			}
		}

		/// <summary>
		/// Returns false before any stats have loaded. Otherwise it asks Steam to wipe stats, and
		/// achievements too because of the true argument.
		/// </summary>
		bool IStatStorage.ResetStatsAndAchievements()
		{
			if (!this.m_statsValid)
			{
				return false;
			}

			SteamUserStats.ResetAllStats(true);

			// Clearing both flags makes Update request stats again and refuse interface calls
			// until they arrive. m_alreadyResetStats makes a later version mismatch throw instead
			// of resetting a second time.
			this.m_statsValid = false;
			this.m_requestedStats = false;
			this.m_alreadyResetStats = true;

			return true;
		}

		void IStatStorage.SuggestWriteOut()
		{
			// Only shortens the cooldown when something is pending, so the upload happens on the
			// next Update rather than right here.
			if (this.m_shouldStoreStats)
			{
				this.m_secondsUntilNextStoreStats = 0.0f;
			}
		}

		// IStatQuery Interface
		bool IStatQuery.IsStatsReady()
		{
			return this.m_statsValid;
		}

		bool IStatQuery.TryGetStat(EStatId statId, out int value)
		{
			// On failure the out value is 0 and the result is false. Callers such as
			// IncrementCounter rely on that false to skip their write.
			if (this.m_statsValid)
			{
				PersistedIntStat stat;
				if (this.m_statDict.TryGetValue(statId, out stat))
				{
					value = stat.Value;
					return true;
				}

				RALRENORLog.Error($"{k_LogPrefix}Unhandled stat {statId}.");
			}
			else
			{
				RALRENORLog.Error($"{k_LogPrefix}Stats not valid.");
			}

			value = 0;
			return false;
		}

		ICollection<EAchievementId> IStatQuery.GetSupportedAchievements()
		{
			// The list is ordered by the ESteamAchievementId key, not by EAchievementId.
			return s_AchievementIdMap.Values;
		}

		AchievementPresentationData IStatQuery.GetPresentationData(EAchievementId achievementId)
		{
			// Returns null (after logging) when stats are not valid or the id has no Steam
			// mapping.
			Achievement achievement = this._getAchievementFor(achievementId);
			if (achievement == null)
			{
				return null;
			}

			int currentProgress;
			int requiredProgress;
			// Progress comes from the evaluator, while name, description and achieved state come
			// from the Steam-loaded record.
			AchievementManager.Instance.GetEvaluator().GetAchievementProgress(achievementId, out currentProgress, out requiredProgress);

			return new AchievementPresentationData(
				achievementId, achievement.Name, achievement.Description,
				currentProgress, requiredProgress,
				achievement.IsAchieved);
		}

		bool IStatQuery.HasBeenAchieved(EAchievementId achievementId)
		{
			Achievement achievement = this._getAchievementFor(achievementId);
			return (achievement != null) && achievement.IsAchieved;
		}

		// Nota Bene: Steam essentially stalls, freezing UI seemingly randomly, if too many calls are made in quick succession, generally set to roughly ~1s GetStat/SetStat + their async callbacks.
		//   religiously stick to the one shot init plan. Even with this, it may initially stall for a second before dumping us into the home scene.
		private float m_secondsUntilNextStoreStats;
		/// <summary>
		/// Counts down in unscaled seconds. At zero or below, Update runs _evaluateAchievements and
		/// resets it to k_achievementCheckPeriodSeconds.
		/// </summary>
		private float m_secondsUntilNextAchievementCheck;
		/// <summary>
		/// One record per key of s_AchievementIdMap, in key order, built in OnEnable.
		/// </summary>
		private Achievement[] m_Achievements;
		private CGameID m_gameId;
		/// <summary>
		/// Becomes true only when RequestCurrentStats returns true, so Update retries the request
		/// each frame until then.
		/// </summary>
		private bool m_requestedStats;
		private bool m_statsValid;
		/// <summary>
		/// Limits the version-mismatch reset to one attempt. After that, a mismatched reload
		/// throws.
		/// </summary>
		private bool m_alreadyResetStats;
		/// <summary>
		/// Set when a cached value changed. Update clears it after pushing all values to Steam with
		/// _setStats.
		/// </summary>
		private bool m_shouldUpdateStatsInSteamDb;
		/// <summary>
		/// Set after _setStats, and cleared only by a StoreStats call that returns true.
		/// </summary>
		private bool m_shouldStoreStats;

		/// <summary>
		/// Steamworks.NET Callback handles. Keeping them in fields keeps the registrations alive
		/// for this component.
		/// </summary>
		protected Callback<UserStatsReceived_t> m_userStatsReceived;
		protected Callback<UserStatsStored_t> m_userStatsStored;
		protected Callback<UserAchievementStored_t> m_userAchievementStored;

		// Signal hookup.
		private bool m_setupSignalHandler;

		private Achievement _getAchievementFor(EAchievementId achievementId)
		{
			if (this.m_statsValid)
			{
				// IndexOfValue is a linear search over the map values, and the index it returns is
				// then used on Keys to get the Steam id.
				int index = s_AchievementIdMap.IndexOfValue(achievementId);
				if (index >= 0)
				{
					ESteamAchievementId steamAchievementId = s_AchievementIdMap.Keys[index];
					Achievement achievement = Array.Find(this.m_Achievements, a => (a.AchievementId == steamAchievementId));
					if (achievement != null)
					{
						return achievement;
					}

					RALRENORLog.Error($"{k_LogPrefix}No Achievement for {steamAchievementId} but it is supposed to support {achievement}.");
				}
				else
				{
					RALRENORLog.Error($"{k_LogPrefix}Achievement {achievementId} not supported.");
				}
			}
			else
			{
				RALRENORLog.Error($"{k_LogPrefix}Stats not valid.");
			}

			return null;
		}

		private void OnEnable()
		{
			// Without Steam, nothing is set up, and m_statsValid keeps its default false, so every
			// interface call is refused.
			if (!SteamManager.Initialized)
			{
				return;
			}

			this._initBindings();

			// Cache the GameID for use in the Callbacks
			this.m_gameId = new CGameID(SteamUtils.GetAppID());

			this.m_userStatsReceived = Callback<UserStatsReceived_t>.Create(this._onUserStatsReceived);
			this.m_userStatsStored = Callback<UserStatsStored_t>.Create(this._onUserStatsStored);
			this.m_userAchievementStored = Callback<UserAchievementStored_t>.Create(this._onUserAchievementStored);

			this.m_requestedStats = false;
			this.m_statsValid = false;

			this.m_alreadyResetStats = false;

			this.m_secondsUntilNextAchievementCheck = 0.0f;

			IList<ESteamAchievementId> achievementIds = s_AchievementIdMap.Keys;

			this.m_Achievements = new Achievement[achievementIds.Count];
			// Iterates backwards, but the result is the same as forwards: slot i holds key i, in
			// enum order.
			for (int i = achievementIds.Count - 1; i >= 0; --i)
			{
				this.m_Achievements[i] = new Achievement(achievementIds[i]);
			}

			// Create/initialize singleton to use as signal receiver if not already existing.
			AchievementManager.Create(this, this);

			this.m_setupSignalHandler = false;
		}

		private void OnApplicationQuit()
		{
			if (this.m_shouldStoreStats)
			{
				// Pushes a pending upload on quit instead of waiting out the cooldown. Values
				// changed but not yet passed to _setStats are not included.
				this._sendStatsToServer();
			}
		}

		public void OnDestroy()
		{
			AchievementManager.Destroy(NetworkManager.Instance);
		}

		private static string _getApiName(ESteamAchievementId achievementId)
		{
			// The enum member's name is the Steam API name. For example, ESteamAchievementId.ZAP
			// is sent as "ZAP".
			return achievementId.ToString();
		}

		private void Update()
		{
			// Only run if the Steamworks API has been loaded and is ready to go.
			if (!SteamManager.Initialized)
			{
				return;
			}

			// Waits for a valid logged-in Steam user before requesting or using stats.
			if (!SteamUser.GetSteamID().IsValid())
			{
				return;
			}

			// Deferred signal handler connection, once singleton is instantiated.
			if (!this.m_setupSignalHandler && (NetworkManager.Instance != null))
			{
				AchievementManager.Instance.SetupSignalHandler(NetworkManager.Instance);
				this.m_setupSignalHandler = true;
			}

			if (!this.m_requestedStats)
			{
				this.m_requestedStats = SteamUserStats.RequestCurrentStats();
			}

			// Everything below needs loaded, version-matched stats.
			if (!this.m_statsValid)
			{
				return;
			}

			// Check if any polled stats changed.
			this._updatePolledStats();

			// Evaluate achievements, but only every X seconds to avoid doing so every frame.
			this.m_secondsUntilNextAchievementCheck -= Time.unscaledDeltaTime;
			if (this.m_secondsUntilNextAchievementCheck <= 0.0f)
			{
				// Reset countdown BEFORE evaluating achievements.
				this.m_secondsUntilNextAchievementCheck = k_achievementCheckPeriodSeconds;

				this._evaluateAchievements();
			}

			// Any change from polling, an interface write or an unlock this frame is pushed here.
			// Marking m_shouldStoreStats then queues the upload below.
			if (this.m_shouldUpdateStatsInSteamDb)
			{
				this._setStats();
				this.m_shouldUpdateStatsInSteamDb = false;
				this.m_shouldStoreStats = true;
			}

			// Only execute the below if there's something to upload and the cooldown has expired.
			this.m_secondsUntilNextStoreStats -= Time.unscaledDeltaTime;
			// After an unlock, _setAchieved has already zeroed the countdown, so this branch
			// uploads in the same frame the achievement was earned.
			if ((this.m_secondsUntilNextStoreStats <= 0.0f) && this.m_shouldStoreStats)
			{
				this._sendStatsToServer();
			}
		}

		private void _setStats()
		{
			// Writes every bound stat, not only changed ones. These calls only stage values in
			// Steam's client until StoreStats uploads them.
			foreach (PersistedIntStat stat in this.m_statDict.Values)
			{
				SteamUserStats.SetStat(stat.ApiName, stat.Value);
			}

			SteamUserStats.SetStat(this.m_statVersion.ApiName, this.m_statVersion.Value);
		}

		private void _sendStatsToServer()
		{
			// Store stats in the Steam database.
			this.m_shouldStoreStats = !SteamUserStats.StoreStats();

			if (this.m_shouldUpdateStatsInSteamDb)
			{
				RALRENORLog.Error($"{k_LogPrefix}StoreStats failed.");
				return;
			}

			// Starts the normal wait before the next periodic upload.
			this.m_secondsUntilNextStoreStats = k_storeStatsPeriod;
		}

		private void _updatePolledStats()
		{
			AchievementEvaluator achievementEvaluator = AchievementManager.Instance.GetEvaluator();

			// Does nothing unless the evaluator reports that polled values changed. Only bound
			// stats in its polled list are compared.
			if (achievementEvaluator.UpdatePolledStats())
			{
				IList<EStatId> polledStatIds = achievementEvaluator.GetPolledStatIds();

				foreach (KeyValuePair<EStatId, PersistedIntStat> statRef in this.m_statDict)
				{
					if (polledStatIds.Contains(statRef.Key))
					{
						// If the polled stat actually changed, adopt it and mark stats for update.
						int polledStat = achievementEvaluator.GetPolledStat(statRef.Key);
						// An unchanged value leaves the update flag alone, which avoids re-sending
						// all stats every frame.
						if (statRef.Value.Value != polledStat)
						{
							statRef.Value.Value = polledStat;

							this.m_shouldUpdateStatsInSteamDb = true;
						}
					}
				}
			}
		}

		private void _evaluateAchievements()
		{
			AchievementEvaluator achievementEvaluator = AchievementManager.Instance.GetEvaluator();

			foreach (Achievement achievement in this.m_Achievements)
			{
				// Achieved records are skipped, so an achievement is never re-checked or re-set
				// once earned, whether it was earned here or loaded from Steam.
				if (!achievement.IsAchieved)
				{
					// Identify neutral achievement to evaluate.
					EAchievementId neutralId;
					// Fails only for a Steam id that is in the enum but missing from the map. No
					// such record is built, because m_Achievements comes from the map keys.
					if (s_AchievementIdMap.TryGetValue(achievement.AchievementId, out neutralId))
					{
						bool isSatisfied = achievementEvaluator.CheckForAchievement(neutralId);
						if (isSatisfied)
						{
							this._setAchieved(achievement);
						}
					}
					else
					{
						RALRENORLog.Error($"Cannot identify neutral achievement for {(typeof(ESteamAchievementId).Name)}.{achievement.AchievementId}.");
					}
				}
			}
		}

		/// <summary>
		/// Records the unlock locally and on Steam, and forces an immediate upload through the
		/// flags and countdown read by Update.
		/// </summary>
		private void _setAchieved(Achievement achievement)
		{
			// Mark internally...
			achievement.IsAchieved = true;

			// mark on Steam, otherwise it was not accounted for!
			SteamUserStats.SetAchievement(_getApiName(achievement.AchievementId));

			this.m_shouldUpdateStatsInSteamDb = true;
			this.m_secondsUntilNextStoreStats = 0.0f;  // Immediately push to game server.
		}


		private void _onUserStatsReceived(UserStatsReceived_t callbackData)
		{
			if (!SteamManager.Initialized)
			{
				return;
			}

			// Make sure it's for us.
			if ((ulong)this.m_gameId != callbackData.m_nGameID)
			{
				return;
			}

			// Other results leave m_statsValid unchanged, so a failed fetch keeps the interfaces
			// refusing calls. m_requestedStats stays true, so no new request is made.
			if (callbackData.m_eResult == EResult.k_EResultOK)
			{
				// Both loads run before the version check, so the cache holds Steam's values even
				// if they are then rejected.
				this._loadAchievements();
				this._loadStats();

				// Protect against Overrun / unsynced state.
				if (this.m_statVersion.Value == k_ExpectedStatVersion)
				{
					this.m_statsValid = true;

					this.m_shouldStoreStats = false;
					this.m_secondsUntilNextStoreStats = k_storeStatsPeriod;
				}
				else
				{
					// (Re)set / init as required, only once, though.
					if (k_ExpectedStatVersion > this.m_statVersion.Value)
					{
						// (Re)set / init as required...
						if (!this.m_alreadyResetStats)
						{
							SteamUserStats.ResetAllStats(true);

							this.m_requestedStats = false;
							this.m_alreadyResetStats = true;
						}
						else
						{
							throw new Exception($"{k_LogPrefix} Stats reset did not work as intended.");
						}
					}
				}
			}
		}

		private void _onUserStatsStored(UserStatsStored_t callbackData)
		{
			// Make sure it's for us.
			if ((ulong)this.m_gameId != callbackData.m_nGameID)
			{
				return;
			}

			// Other results, including failures, are ignored here. The InvalidParam case reloads
			// from Steam by reusing the received handler with a made-up OK result.
			if (callbackData.m_eResult == EResult.k_EResultInvalidParam)
			{
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				UserStatsReceived_t fakeCallback = new UserStatsReceived_t();
				fakeCallback.m_eResult = EResult.k_EResultOK;
				fakeCallback.m_nGameID = (ulong)this.m_gameId;
				this._onUserStatsReceived(fakeCallback);
			}
		}

		private void _onUserAchievementStored(UserAchievementStored_t callbackData)
		{
			// Make sure it's for us.
			if ((ulong)this.m_gameId != callbackData.m_nGameID)
			{
				return;
			}

			// See `steam_api.h`. This distinguishes between updated achievement _status_ and achievement progress.
			if ((callbackData.m_nMaxProgress == 0) && (callbackData.m_nCurProgress == 0))
			{
				// Here we know the achievement has been awarded.
				if (AchievementManager.Instance != null)
				{
					// A linear search matching the Steam API name back to the neutral id. A name
					// with no match shows no toast.
					foreach (var kvp in s_AchievementIdMap)
					{
						if (kvp.Key.ToString() == callbackData.m_rgchAchievementName)
						{
							AchievementManager.Instance.PresentAchievementToast(kvp.Value);
							break;
						}
					}
				}
			}
		}

		private void _loadAchievements()
		{
			foreach (Achievement achievement in this.m_Achievements)
			{
				string apiName = _getApiName(achievement.AchievementId);
				// The achieved flag is written straight into the record. Name and description come
				// from Steam's "name" and "desc" display attributes.
				if (SteamUserStats.GetAchievement(apiName, out achievement.IsAchieved))
				{
					achievement.Name = SteamUserStats.GetAchievementDisplayAttribute(apiName, "name");
					achievement.Description = SteamUserStats.GetAchievementDisplayAttribute(apiName, "desc");
				}
				else
				{
					// Don't break the game if fetching achievements from Steam failed...
					RALRENORLog.Error($"{k_LogPrefix}SteamUserStats.GetAchievement failed for \"{apiName}\".");
					// Placeholder text keeps the presentation data non-empty when Steam has no
					// such achievement.
					achievement.Name = "??????";
					achievement.Description = "?";
				}
			}
		}

		private void _loadStats()
		{
			foreach (PersistedIntStat stat in this.m_statDict.Values)
			{
				// The return value is ignored, so a stat that Steam does not know about keeps
				// whatever value the call leaves in it.
				SteamUserStats.GetStat(stat.ApiName, out stat.Value);
			}

			// Loaded last but read first by _onUserStatsReceived to decide whether the other
			// values are accepted.
			SteamUserStats.GetStat(this.m_statVersion.ApiName, out this.m_statVersion.Value);
		}
	}
}
