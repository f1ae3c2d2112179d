/*
 * Decides whether an achievement is earned and how far along it is. Most achievements are one
 * stored stat checked against a threshold from a lookup table. Three come from flags on transient
 * data, and any other id is logged as unhandled and reported as unmet. A few stats are polled
 * instead: UpdatePolledStats copies the player level and trial results into the transient cache no
 * more than once every six seconds, and GetPolledStatIds and GetPolledStat expose them.
 */
using System.Collections.Generic;
using RALRENOR.GameModes.Trials;

namespace RALRENOR.Achievement
{
    internal class AchievementEvaluator
    {
        /// <summary>
        /// Prepended to the unhandled-id error message.
        /// </summary>
        private const string k_LogPrefix = "#achievements# ";

        /// <summary>
        /// Comparisons that IsMet supports between a stat and its target.
        /// </summary>
        public enum ComparisonOp
        {
            EQ,
            LE,
            GE
        }

        /// <summary>
        /// One threshold rule: a stat id, a comparison and a target value.
        /// </summary>
        private struct IntStatRequirement
        {
            public readonly EStatId StatId;
            public readonly ComparisonOp Comparison;
            public readonly int TargetValue;

            public IntStatRequirement(EStatId statId, ComparisonOp comparison, int targetValue)
            {
                StatId = statId;
                Comparison = comparison;
                TargetValue = targetValue;
            }

            public bool IsMet(IStatQuery statQuery)
            {
                // Must have this stat for it to be met.
                if (statQuery.TryGetStat(StatId, out int stat))
                {
                    // Example: GE 10 is met by a stat of 12 but not by 9.
                    switch (Comparison)
                    {
                        case ComparisonOp.EQ: return stat == TargetValue;
                        case ComparisonOp.GE: return stat >= TargetValue;
                        case ComparisonOp.LE: return stat <= TargetValue;

                        // Reached only by a ComparisonOp value outside the three named members.
                        default: throw new System.NotImplementedException();
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Every entry uses GE, so each achievement here is a threshold reached by counting up; ids
        /// missing from this table go to the switch in CheckForAchievement.
        /// </summary>
        private readonly Dictionary<EAchievementId, IntStatRequirement> m_SimpleStatRequirementDict = new Dictionary<EAchievementId, IntStatRequirement>()
        {
            { EAchievementId.SoldierOfTheKingdom, new IntStatRequirement(EStatId.humanMatches, ComparisonOp.GE, 10) },
            { EAchievementId.CommanderOfTheKingdom, new IntStatRequirement(EStatId.humanMatches, ComparisonOp.GE, 40) },
            { EAchievementId.MinionOfTheRestless, new IntStatRequirement(EStatId.undeadMatches, ComparisonOp.GE, 10) },
            { EAchievementId.MasterOfTheRestless, new IntStatRequirement(EStatId.undeadMatches, ComparisonOp.GE, 40) },
            { EAchievementId.GruntOfTheGovernance, new IntStatRequirement(EStatId.demonMatches, ComparisonOp.GE, 10) },
            { EAchievementId.WarlordOfTheGovernance, new IntStatRequirement(EStatId.demonMatches, ComparisonOp.GE, 40) },
            { EAchievementId.SerfOfTheWorld, new IntStatRequirement(EStatId.castleGroundsMatches, ComparisonOp.GE, 20) },
            { EAchievementId.ProtectorOfTheWorld, new IntStatRequirement(EStatId.castleGroundsMatches, ComparisonOp.GE, 60) },
            { EAchievementId.DwellerOfTheNetherrealm, new IntStatRequirement(EStatId.netherrealmMatches, ComparisonOp.GE, 20) },
            { EAchievementId.DominatorOfTheNetherrealm, new IntStatRequirement(EStatId.netherrealmMatches, ComparisonOp.GE, 60) },
            { EAchievementId.PeasantOfTheDomain, new IntStatRequirement(EStatId.voidTempleMatches, ComparisonOp.GE, 20) },
            { EAchievementId.HighLordOfTheDomain, new IntStatRequirement(EStatId.voidTempleMatches, ComparisonOp.GE, 60) },
            { EAchievementId.ChampionRising, new IntStatRequirement(EStatId.matchesWon, ComparisonOp.GE, 1) },
            { EAchievementId.ChangeYourFace, new IntStatRequirement(EStatId.maskChanges, ComparisonOp.GE, 1) },
            { EAchievementId.HangingOutWithTheGuys, new IntStatRequirement(EStatId.bestArenaScore, ComparisonOp.GE, 600) },
            { EAchievementId.GettingComfortable, new IntStatRequirement(EStatId.bestArenaScore, ComparisonOp.GE, 1200) },
            { EAchievementId.NowhereElseToGo, new IntStatRequirement(EStatId.bestArenaScore, ComparisonOp.GE, 2400) },
            { EAchievementId.PassThePopcorn, new IntStatRequirement(EStatId.matchesSpectated, ComparisonOp.GE, 1) },
            { EAchievementId.NumberOneFanboi, new IntStatRequirement(EStatId.matchesSpectated, ComparisonOp.GE, 50) },
            { EAchievementId.LikeTheFistOfAnAngryGod, new IntStatRequirement(EStatId.dominationVictories, ComparisonOp.GE, 1) },
            { EAchievementId.SeeYourEnemiesDrivenBeforeYou, new IntStatRequirement(EStatId.dominationVictories, ComparisonOp.GE, 10) },
            { EAchievementId.OnTheEdgeOfAKnife, new IntStatRequirement(EStatId.marginalVictories, ComparisonOp.GE, 1) },
            { EAchievementId.HonoraryMemberOfTheBrotherhood, new IntStatRequirement(EStatId.bombersUsed, ComparisonOp.GE, 200) },
            { EAchievementId.BearlyAProblem, new IntStatRequirement(EStatId.maxBehemothKills, ComparisonOp.GE, 30) },
            { EAchievementId.Zap, new IntStatRequirement(EStatId.lightningTrapKills, ComparisonOp.GE, 200) },
            { EAchievementId.MoreMana, new IntStatRequirement(EStatId.catalystManaAcquired, ComparisonOp.GE, 100) },
            { EAchievementId.Acupunctured, new IntStatRequirement(EStatId.mostKilledBySpikeTrap, ComparisonOp.GE, 15) },
            { EAchievementId.YouAreAlreadyDefeated, new IntStatRequirement(EStatId.maxStasisKills, ComparisonOp.GE, 10) },
            { EAchievementId.Rookie, new IntStatRequirement(EStatId.playerLevel, ComparisonOp.GE, 10) },
            { EAchievementId.Expert, new IntStatRequirement(EStatId.playerLevel, ComparisonOp.GE, 30) },
            { EAchievementId.Master, new IntStatRequirement(EStatId.playerLevel, ComparisonOp.GE, 60) },
            { EAchievementId.ANewGod, new IntStatRequirement(EStatId.trialsWarCh1MatchesCompleted, ComparisonOp.GE, 8) },
            { EAchievementId.LongLiveTheGodKing, new IntStatRequirement(EStatId.trialsWarCh1StarsGained, ComparisonOp.GE, 24) },
            { EAchievementId.FindHim, new IntStatRequirement(EStatId.trialsKillTheKingCh1MatchesCompleted, ComparisonOp.GE, 8) },
            { EAchievementId.NoSpaceIsSafe, new IntStatRequirement(EStatId.trialsKillTheKingCh1StarsGained, ComparisonOp.GE, 24) },
            { EAchievementId.AllAccordingToPlan, new IntStatRequirement(EStatId.trialsOrderlyDestructionCh1MatchesCompleted, ComparisonOp.GE, 8) },
            { EAchievementId.EveryoneInALine, new IntStatRequirement(EStatId.trialsOrderlyDestructionCh1StarsGained, ComparisonOp.GE, 24) },
            { EAchievementId.ThroughFireAndIce, new IntStatRequirement(EStatId.trialsWarCh2MatchesCompleted, ComparisonOp.GE, 8) },
            { EAchievementId.TheGodKingIsEternal, new IntStatRequirement(EStatId.trialsWarCh2StarsGained, ComparisonOp.GE, 24) },
        };

        /// <summary>
        /// Exactly the nine ids that UpdatePolledStats writes: the player level, plus a completion
        /// stat and a star stat for each of four trials.
        /// </summary>
        private readonly EStatId[] k_TransientCachedStats = new[]
        {
            EStatId.playerLevel,
            EStatId.trialsKillTheKingCh1MatchesCompleted,
            EStatId.trialsKillTheKingCh1StarsGained,
            EStatId.trialsOrderlyDestructionCh1MatchesCompleted,
            EStatId.trialsOrderlyDestructionCh1StarsGained,
            EStatId.trialsWarCh1MatchesCompleted,
            EStatId.trialsWarCh1StarsGained,
            EStatId.trialsWarCh2MatchesCompleted,
            EStatId.trialsWarCh2StarsGained,
        };

        /// <summary>
        /// Source of stored stats for requirement checks and progress.
        /// </summary>
        private readonly IStatQuery StatQuery;
        /// <summary>
        /// Holds the session flags for the three special achievements and the polled stat cache
        /// with its expiry time.
        /// </summary>
        private readonly TransientData Transient;

        /// <summary>
        /// Seconds that a refresh of the polled stats stays valid before the next one may run.
        /// </summary>
        private const float k_TransientCacheFreshnessSeconds = 6.0f;

        /// <summary>
        /// Both dependencies are kept for the evaluator's lifetime, and nothing is read until a
        /// method is called.
        /// </summary>
        public AchievementEvaluator(IStatQuery statQuery, TransientData transient)
        {
            StatQuery = statQuery;
            Transient = transient;
        }

        /// <summary>
        /// Returns true only when it refreshed the cache, which requires a current player, a trials
        /// instance and an expired cache.
        /// </summary>
        public bool UpdatePolledStats()
        {
            float now = UnityEngine.Time.realtimeSinceStartup;

            var player = PlayerProfile.CurrentPlayer;
            var trials = TheTrialsInstance.Instance;

            // A missing player, missing trials or an unexpired cache skips the whole refresh, so
            // the checks inside always see non-null values.
            if (player != null && trials != null && now >= Transient.StatCache.ExpirationTime)
            {
                Transient.StatCache[EStatId.playerLevel] = player != null ? player.Level : 0;

                if (trials != null)
                {
                    // Find returns null when no trial matches, and that trial's stats are then
                    // written as 0.
                    var trial = trials.Trials.Find(t => t.TrialData.GameMode == GameModes.GameMode.War &&
                                                        t.TrialData.Chapter == 1);
                    _updateTrialStats(trial, EStatId.trialsWarCh1MatchesCompleted, EStatId.trialsWarCh1StarsGained);

                    trial = trials.Trials.Find(t => t.TrialData.GameMode == GameModes.GameMode.KillTheKing &&
                                                    t.TrialData.Chapter == 1);
                    _updateTrialStats(trial, EStatId.trialsKillTheKingCh1MatchesCompleted, EStatId.trialsKillTheKingCh1StarsGained);

                    trial = trials.Trials.Find(t => t.TrialData.GameMode == GameModes.GameMode.OrderlyDestruction &&
                                                    t.TrialData.Chapter == 1);
                    _updateTrialStats(trial, EStatId.trialsOrderlyDestructionCh1MatchesCompleted, EStatId.trialsOrderlyDestructionCh1StarsGained);

                    trial = trials.Trials.Find(t => t.TrialData.GameMode == GameModes.GameMode.War &&
                                                    t.TrialData.Chapter == 2);
                    _updateTrialStats(trial, EStatId.trialsWarCh2MatchesCompleted, EStatId.trialsWarCh2StarsGained);
                }

                // Example: refreshing at 100 seconds sets the expiry to 106, so calls at 105
                // return false and leave the cache untouched.
                Transient.StatCache.ExpirationTime = now + k_TransientCacheFreshnessSeconds;
                return true;
            }
            return false;
        }

        public IList<EStatId> GetPolledStatIds()
        {
            // Returns the array itself, not a copy, so writes through the list change it.
            return k_TransientCachedStats;
        }

        public int GetPolledStat(EStatId statId)
        {
            // Reads the transient cache as last refreshed, without triggering a refresh.
            return Transient.StatCache[statId];
        }

        public bool CheckForAchievement(EAchievementId achievementId)
        {
            // Table entries are answered from stored stats before the special cases are
            // considered.
            if (m_SimpleStatRequirementDict.TryGetValue(achievementId, out var requirement))
            {
                return requirement.IsMet(StatQuery);
            }

            switch (achievementId)
            {
                // These three depend on flags in the transient data rather than on a stat
                // threshold.
                case EAchievementId.DeathByAThousandCuts: return Transient.DidDestroyTowerByArchers;
                case EAchievementId.AnUndyingHorde: return Transient.DidUndyingHorde;
                case EAchievementId.VictoryFromAbove: return Transient.DidDestroyTowerByFireball;
                default:
                    // Unknown ids are logged and count as not earned rather than throwing.
                    RALRENORLog.Error("{0}Unhandled achievement id: {1}", k_LogPrefix, achievementId);
                    return false;
            }
        }

        public bool GetAchievementProgress(EAchievementId achievementId, out int progress, out int maxProgress)
        {
            // Progress is reported only for a GE table entry whose stat exists; special
            // achievements and missing stats fall through to zero.
            if (m_SimpleStatRequirementDict.TryGetValue(achievementId, out var requirement) &&
                requirement.Comparison == ComparisonOp.GE &&
                StatQuery.TryGetStat(requirement.StatId, out int count))
            {
                maxProgress = requirement.TargetValue;
                // Clamped to the target; for example, 14 human matches against a target of 10
                // reports 10 of 10.
                progress = System.Math.Min(count, maxProgress);
                return true;
            }

            progress = maxProgress = 0;
            return false;
        }

        /// <summary>
        /// Writes the stored stat, or the default when the query has none.
        /// </summary>
        private void _getStatOrDefault(EStatId statId, int defaultValue, out int value)
        {
            if (!StatQuery.TryGetStat(statId, out value))
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Writes a trial's win count and stars earned into the two given cache slots.
        /// </summary>
        private void _updateTrialStats(TrialInstance trial, EStatId completionStat, EStatId starStat)
        {
            // A null trial reports zero wins and zero stars.
            Transient.StatCache[completionStat] = trial == null ? 0 : trial.WinCount();
            Transient.StatCache[starStat] = trial == null ? 0 : trial.StarsEarned;
        }
    }
}
