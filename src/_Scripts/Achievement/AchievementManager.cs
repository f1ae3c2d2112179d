/*
 * Keeps the single stat-tracking object that turns game events into stat updates and per-session
 * flags. Game code reaches it through Instance and calls the Fire, Stasis and lightning trap
 * methods and FireMatchHasResults; each call either writes a counter or best value through
 * IStatStorage or sets a field on the shared TransientData. BeginMatch hooks entity spawn and
 * death callbacks for the local god, and those callbacks feed the same two places. The host sends
 * the thousand cuts signal through NetworkManager, and each client handler sets the matching flag.
 * Create must run once before any use, and Destroy clears it so Create can run again.
 */
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.UI;
using UnityEngine;

namespace RALRENOR.Achievement
{
    class AchievementManager
    {
        /// <summary>
        /// Set only by Create and cleared only by Destroy, so it is null before the first Create
        /// and after Destroy.
        /// </summary>
        public static AchievementManager Instance { get; private set; }

        /// <summary>
        /// Put in front of every error this class logs about stats.
        /// </summary>
        private const string k_LogPrefix = "#achievements# ";

        // stat storages will be responsible for calling this static Create method directly when
        // the prerequisites (stats and achievements are go) are satisfied.
        public static AchievementManager Create(IStatStorage statStorage, IStatQuery statQuery)
        {
            // A second Create while an instance exists throws, so Destroy has to run before
            // another storage can build a new manager.
            if (Instance != null)
                throw new System.Exception("AchievementManager should be created by a stat storage implementation, of which there should be only one.");

            Instance = new AchievementManager(statStorage, statQuery);
            return Instance;
        }

        private AchievementManager(IStatStorage statStorage, IStatQuery statQuery)
        {
            StatStorage = statStorage;
            StatQuery = statQuery;
            Transient = new TransientData();
            // The evaluator gets the same TransientData object, so flags set here through events
            // and callbacks are the values it reads.
            Evaluator = new AchievementEvaluator(statQuery, Transient); // stat query might be available later.
        }

        // To be called by ui.
        public void SetupSignalHandler(NetworkManager networkManager)
        {
            // The flag makes repeated calls register the handler only once; Destroy reads the same
            // flag to decide whether there is anything to unregister.
            if (!m_didSetupSignalHandler)
            {
                networkManager.RegisterAchievementSignalHandler(_clientAchievementHandler);
                m_didSetupSignalHandler = true;
            }
        }

        /// <summary>
        /// Does nothing when there is no instance. It unregisters the handler only if one was
        /// registered, then clears Instance so a later Create succeeds.
        /// </summary>
        public static void Destroy(NetworkManager networkManager)
        {
            if (Instance != null)
            {
                if (Instance.m_didSetupSignalHandler)
                {
                    // With a null network manager the removal is skipped, but the flag and
                    // Instance are still cleared.
                    if (networkManager != null)
                        networkManager.RemoveAchievementSignalHandler(Instance._clientAchievementHandler);
                    Instance.m_didSetupSignalHandler = false;
                }
                Instance = null;
            }
        }

        public IStatQuery GetStats()
        {
            return StatQuery;
        }

        public AchievementEvaluator GetEvaluator()
        {
            return Evaluator;
        }

        /// <summary>
        /// On the Oculus controller platform, an existing VR popup manager shows the achievement
        /// and the method returns. Otherwise the camera rig's toast controller queues it, and when
        /// neither exists nothing is shown.
        /// </summary>
        public void PresentAchievementToast(EAchievementId achievementId)
        {
            if (BootstrapMainUI.Instance.CameraRig.VRControls.m_controllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
            {
                VRPopupManager popupManager = VRPopupManager.Instance;
                // Uses Unity's object-to-bool conversion, which is false for a null or destroyed
                // popup manager.
                if (popupManager)
                {
                    popupManager.TriggerAchievementPopup(achievementId);
                    return;
                }
            }

            ToastController toastController = BootstrapMainUI.Instance.CameraRig.ToastController;
            if (toastController != null)
                toastController.QueueToastAchievement(achievementId);
        }

        /// <summary>
        /// Records one finished match into persistent stats. Nothing is recorded when there is no
        /// local player or when any player left the match. Otherwise a player records faction, map,
        /// win or loss and the multiplayer extras, while a spectator records only a spectated
        /// match. Either way a single SuggestWriteOut follows the updates.
        /// </summary>
        public void FireMatchHasResults(MatchResults results)
        {
            // We can arrive here with this as current even though we're not in an active Match.
            if (Player.LocalPlayer == null)
                return; 
            
            var matchStates = results.MatchStates;
            int myIndex = -1;
            bool someLeftMatch = false;
            // Scans every state. someLeftMatch becomes the OR of all LeftMatch values. Because the
            // loop runs backwards, the lowest index wins if more than one state has the local god
            // id.
            for (int i = matchStates.Length - 1; i >= 0; --i)
            {
                if (matchStates[i].GodId == results.LocalPlayerGodId)
                    myIndex = i;
                someLeftMatch = someLeftMatch || matchStates[i].LeftMatch;
            }

            bool isSpectating = Player.LocalPlayer.IsSpectating;

            // Example: in a four-player match where one player left, no counter changes and no
            // write-out is suggested.
            if (!someLeftMatch)
            {
                if (!isSpectating)
                {
                    // Expects the local god id to be among MatchStates, so that myIndex points at
                    // the local player's state.
                    switch (matchStates[myIndex].Faction)
                    {
                        case Faction.Human:
                            StatStorage.IncrementCounter(EStatId.humanMatches, 1);
                            break;
                        case Faction.Undead:
                            StatStorage.IncrementCounter(EStatId.undeadMatches, 1);
                            break;
                        case Faction.Demon:
                            StatStorage.IncrementCounter(EStatId.demonMatches, 1);
                            break;
                        default:
                            RALRENORLog.Error($"{k_LogPrefix}Unhandled faction.");
                            break;
                    }

                    // The map is stored as a Faction value, and each faction value selects one
                    // map's match counter.
                    switch (results.Map)
                    {
                        case Faction.Human:
                            StatStorage.IncrementCounter(EStatId.castleGroundsMatches, 1);
                            break;
                        case Faction.Undead:
                            StatStorage.IncrementCounter(EStatId.netherrealmMatches, 1);
                            break;
                        case Faction.Demon:
                            StatStorage.IncrementCounter(EStatId.voidTempleMatches, 1);
                            break;
                        default:
                            RALRENORLog.Error($"{k_LogPrefix}Unhandled map."); // shouldn't happen, we should know the map in all cases
                            break;
                    }

                    // Domination and marginal victories are counted only on multiplayer wins. A
                    // loss only increments matchesLost.
                    if (matchStates[myIndex].IsWinner)
                    {
                        StatStorage.IncrementCounter(EStatId.matchesWon, 1);

                        if (results.MatchType == MatchType.MP)
                        {
                            if (results.IsDomination)
                                StatStorage.IncrementCounter(EStatId.dominationVictories, 1);
                            if (results.IsMarginal)
                                StatStorage.IncrementCounter(EStatId.marginalVictories, 1);
                        }
                    }
                    else
                    {
                        StatStorage.IncrementCounter(EStatId.matchesLost, 1);
                    }

                    if (results.MatchType == MatchType.MP)
                    {
                        // NOTE: Right now, it seems using matchState.GodLeaderboardScore would be right,
                        // except leftmatch makes it 0. So, use the information we'd gotten for the
                        // leaderboard anyway. The only misalignment is that the game calculates leaderboards
                        // after a realtime Second and this is calculated immediately, matters very little.
                        StatStorage.SetIfIncrement(EStatId.bestArenaScore, results.LocalGodLeaderboardScore);
                    }
                }
                else
                {
                    StatStorage.IncrementCounter(EStatId.matchesSpectated, 1);
                }

                // Runs once per recorded match, for both players and spectators, after all of that
                // match's stat changes.
                StatStorage.SuggestWriteOut();
            }
        }

        public void FireMaskChanged()
        {
            StatStorage.IncrementCounter(EStatId.maskChanges, 1);
        }

        public void FireFlagTowerByFireball()
        {
            // Only sets a session flag in TransientData; no stat is written.
            Transient.DidDestroyTowerByFireball = true;
        }
        
        public void FireManaCatalystGain()
        {
            StatStorage.IncrementCounter(EStatId.catalystManaAcquired, 1);
        }

        public void FireBehemothMurderSpree(int murderSpreeAmount)
        {
            // Keeps the largest spree seen rather than adding it up. The spike trap spree below
            // works the same way.
            StatStorage.SetIfIncrement(EStatId.maxBehemothKills, murderSpreeAmount);
        }

        public void FireSpikeTrapMurderSpree(int murderSpreeAmount)
        {
            StatStorage.SetIfIncrement(EStatId.mostKilledBySpikeTrap, murderSpreeAmount);
        }

        public void ClientAddLightningTrapKill()
        {
            StatStorage.IncrementCounter(EStatId.lightningTrapKills, 1);
        }

        /// <summary>
        /// Needs Player.LocalPlayer to be set. A spectator gets no callbacks, so none of the
        /// in-match achievements can be tracked for them.
        /// </summary>
        public void BeginMatch()
        {
            if (Player.LocalPlayer.IsSpectating == false)
            {
                God localGod = Player.LocalPlayer.God;
                _setupLightningTrap(localGod);
                _setupThousandCuts(localGod);
                _setupBomberSpawn(localGod);
                _setupUndyingHorde(localGod);
            }
        }

        /// <summary>
        /// Each kill extends the current streak and offers it as the best. For example, a cast
        /// followed by 3 kills offers 3; a new cast followed by 2 kills offers 2, and the stored
        /// maximum stays 3.
        /// </summary>
        public void FireStasisKill()
        {
            ++Transient.StasisKills;
            StatStorage.SetIfIncrement(EStatId.maxStasisKills, Transient.StasisKills);
        }

        public void StasisCast()
        {
            // Starts a new streak, so kills from an earlier cast no longer add up.
            Transient.StasisKills = 0;
        }
        
        private readonly IStatStorage StatStorage;
        private readonly IStatQuery StatQuery;
        private readonly TransientData Transient;
        private readonly AchievementEvaluator Evaluator;
        /// <summary>
        /// Set by SetupSignalHandler and reset by Destroy.
        /// </summary>
        private bool m_didSetupSignalHandler = false;

        /// <summary>
        /// Builds a death callback with the LightningTrap type and the opponent god, and attaches
        /// it to new entities of any type. Each time it fires, it adds one to lightningTrapKills.
        /// </summary>
        private void _setupLightningTrap(God god)
        {
            EntityManager.Instance.AddToNewEntitiesCallback(new EntityCallback(Entity.EntityCallbackType.DEATH, (entity, value) =>
            {
                StatStorage.IncrementCounter(EStatId.lightningTrapKills, 1);
            }, EntityType.LightningTrap, god.GetOpponent()), EntityType.Any, true);
        }

        /// <summary>
        /// Both callbacks watch new towers. The one built with the opponent god sets the archer
        /// flag locally. The one built with the local god sends the signal to clients, whose
        /// handler sets that same flag.
        /// </summary>
        private void _setupThousandCuts(God god)
        {
            EntityManager.Instance.AddToNewEntitiesCallback(new EntityCallback(Entity.EntityCallbackType.DEATH, (entity, value) =>
            {
                Transient.DidDestroyTowerByArchers = true;
            }, EntityType.Arrows, god.GetOpponent()), EntityType.Tower, true);

            // The logic of this is slightly weird,
            // so I'll expand on how it works:
            // We only signal stat updates to the player
            // that lost their tower as they're the only
            // ones currently capable of being awarded this
            // achievement
            EntityManager.Instance.AddToNewEntitiesCallback(new EntityCallback(Entity.EntityCallbackType.DEATH, (entity, value) =>
            {
                _signalToClientThousandCuts();
            }, EntityType.Arrows, god), EntityType.Tower, true);
        }

        private void _setupBomberSpawn(God god)
        {
            // Fires on each Bomber spawn that matches the local god, adding one to bombersUsed
            // every time.
            EntityManager.Instance.AddEntityLifecycleCallback(new EntityCallback(Entity.EntityCallbackType.SPAWN, (entity, value) =>
            {
                // update this stat regardless of player count (everyone sees everything)
                StatStorage.IncrementCounter(EStatId.bombersUsed, 1);
            }, EntityType.Any, god), EntityType.Bomber);
        }

        // Test by testing:
        // Summon five skeleton archers (/test skele 5).
        // Then summon two necromancers and two death knights (/test necro & /test knight).
        // Minions should be destroyed (there should be no remaining replacement skeletons, undead achievement is gotten).
        // AND ALTERNATIVELY test with lower valued skeleton archers (/test skele 1), leader should be killed,
        // BUT there should be new spawning skeletons (undead achievement is not gotten).
        private void _setupUndyingHorde(God god)
        {
            // The three callbacks are identical and differ only in the spawn type they watch:
            // Death, Skeleton or Necromancer. Each spawn re-checks the criteria. Once set, the
            // flag stays true until TransientData.InvalidateCaches clears it.
            EntityManager.Instance.AddEntityLifecycleCallback(new EntityCallback(Entity.EntityCallbackType.SPAWN, (entity, value) =>
            {
                if (_checkNecroHulkAndSkeleton())
                {
                    Transient.DidUndyingHorde = true;
                }
            }, EntityType.Any, god), EntityType.Death);

            EntityManager.Instance.AddEntityLifecycleCallback(new EntityCallback(Entity.EntityCallbackType.SPAWN, (entity, value) =>
            {
                if (_checkNecroHulkAndSkeleton())
                {
                    Transient.DidUndyingHorde = true;
                }
            }, EntityType.Any, god), EntityType.Skeleton);

            EntityManager.Instance.AddEntityLifecycleCallback(new EntityCallback(Entity.EntityCallbackType.SPAWN, (entity, value) =>
            {
                if(_checkNecroHulkAndSkeleton())
                {
                    Transient.DidUndyingHorde = true;
                }
            }, EntityType.Any, god), EntityType.Necromancer);
        }

        // To be called on the host
        // as it'll take care of notifying the clients
        // one way or another
        private void _signalToClientThousandCuts()
        {
            // The shown handler on the receiving side is _clientAchievementHandler, which ignores
            // the signal for spectators.
            NetworkManager.Instance.NotifyClientsOfAchievement(EClientAchievementSignal.DeathByAThousandCuts);
        }

        //method to check if specific entity has minions in hulk, called within the entityCallback above
        private bool _checkNecroHulkAndSkeleton()
        {
            // Always false for a spectator; otherwise the result comes from the local player's own
            // criteria check.
            return (Player.LocalPlayer.IsSpectating == false && Player.LocalPlayer.UndyingHordeCriteriaMet());
        }

        /// <summary>
        /// Throws InvalidOperationException while stats are not ready. Otherwise it clears the
        /// transient cache and flags first, so no stale session state survives, and then returns
        /// the storage's reset result.
        /// </summary>
        public bool ResetStatsAndAchievements()
        {
            if (StatQuery.IsStatsReady() == false)
                throw new System.InvalidOperationException("No go.");
            Transient.InvalidateCaches();
            return StatStorage.ResetStatsAndAchievements();
        }


        private bool _isSinglePlayerMatchType(MatchType matchType)
        {
            // True when matchType appears in k_SinglePlayerMatchTypes.
            return System.Array.IndexOf(k_SinglePlayerMatchTypes, matchType) >= 0;
        }

        /// <summary>
        /// Handles only DeathByAThousandCuts; any other signal is logged as an error.
        /// </summary>
        private void _clientAchievementHandler(EClientAchievementSignal signaledAchievement)
        {
            switch (signaledAchievement)
            {

                case EClientAchievementSignal.DeathByAThousandCuts:
                    {
                        if (!Player.LocalPlayer.IsSpectating)
                        {
                            Transient.DidDestroyTowerByArchers = true;
                        }
                        break;
                    }
                default:
                    {
                        RALRENORLog.Error("Received signal of non supported achievement from server");
                        break;
                    }
            }
        }

        /// <summary>
        /// The single-player match types that _isSinglePlayerMatchType checks against.
        /// </summary>
        private static readonly MatchType[] k_SinglePlayerMatchTypes = new MatchType[]
        {
            MatchType.SPPrac,
            MatchType.SPWar,
            MatchType.SPFTF,
            MatchType.SPOD,
            MatchType.SPKTK
        };

        /// <summary>
        /// Input for FireMatchHasResults. LocalPlayerGodId finds the local entry in MatchStates,
        /// and LocalGodLeaderboardScore feeds bestArenaScore only in multiplayer. IsDomination and
        /// IsMarginal count only on multiplayer wins.
        /// </summary>
        public class MatchResults
        {
            public MatchType MatchType;
            public Faction Map;
            public GameManager.PublicMatchState[] MatchStates;
            public string LocalPlayerGodId;
            public int LocalGodLeaderboardScore;
            public bool IsDomination;
            public bool IsMarginal;
        }
    }
}
