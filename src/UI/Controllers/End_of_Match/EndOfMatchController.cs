/*
 * Builds and runs the end-of-match results scroll. Create makes the controller and its
 * PaperScroll, and _init adds a second seat panel when both seats are shown. _init then saves the
 * local player's XP gain to the profile at once and schedules a timed reward sequence on a
 * DelayedActionHandler that Update ticks each frame. Each seat's XP bar animation is driven by
 * per-seat GodData, which tracks the displayed level and XP apart from the saved profile. The
 * header term is chosen from towers destroyed and forfeits, and TimeForRewards reports how long
 * the scheduled sequence lasts.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TMPro;
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Rules;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace RALRENOR.UI.Controllers {
    public class EndOfMatchController : Controller {
        [Serializable]
        public class MenuSetup {
            [Serializable]
            public class SeatInfo {
                public SeatInfo(int towersDestroyed, TeamColor teamColor, Color color, Faction faction, bool isAI, bool isForfeit, bool isLocal, int startXp, int startLevel) {
                    TowersDestroyed = towersDestroyed;
                    TeamColor = teamColor;
                    Color = color;
                    Faction = faction;
                    IsAI = isAI;
                    IsForfeit = isForfeit;
                    IsLocal = isLocal;
                    StartXp = startXp;
                    StartLevel = startLevel;
                }

                public int TowersDestroyed;
                public TeamColor TeamColor;
                public Color Color;
                public Faction Faction;
                public bool IsAI;
                public bool IsForfeit;
                public bool IsLocal;
                public int StartXp;
                public int StartLevel;
            }

            public bool MoveCamera;
            /// <summary>
            /// Compared with the seat index in loops. A value that matches no seat gives no seat
            /// the win sprite or victory bonus.
            /// </summary>
            public int WinnerSeat;
            /// <summary>
            /// Compared with the highest tower count to pick the header term, and passed to the XP
            /// reward calculations.
            /// </summary>
            public int MaxTowers;
            public bool DoLevelUp;
            /// <summary>
            /// When true, the seat panel is not duplicated and the divider is hidden, and the trial
            /// reward panel is scheduled before that seat's XP rewards.
            /// </summary>
            public bool DoOnly1stSeat;
            public int RoundNumber;

            /// <summary>
            /// Must hold an entry for every seat panel, because panels are matched to Seats by
            /// position.
            /// </summary>
            public List<SeatInfo> Seats = new List<SeatInfo>(NUM_SEATS);
        }

        /// <summary>
        /// The level and in-level XP currently shown for one seat. Each visual reward advances it,
        /// so the next reward animates from where the previous one ended.
        /// </summary>
        private class GodData {
            public int VisualMatchXp;
            public int VisualLevel;
        }

        public bool AutoPositionScroll = true;
        public bool DisableHeaderForNow = true;
        /// <summary>
        /// World Y coordinate at which the scroll is placed.
        /// </summary>
        public int ScrollHeight = 10;
        public float MoveCameraDelay = 1;
        public float ScrollOpenDelay = 1.5f;

        public PaperScroll PaperScrollPrefab;

        public XpRewards Rewards;
        public GodLevels GodLevels;
        public CommonData CommonData;

        /// <summary>
        /// Seconds between steps in each seat's reward timeline.
        /// </summary>
        public float DurationPerReward = 2;
        public float DurationPerSpecialReward = 5;

        public RewardCardBehaviour RewardCard;
        public GameObject HornConfetti;

        public PlayerDataList PlayerDataList;

        public TrialRewardPanel TrialRewardPrefab;

        // References
        public Button CloseMenuButton;
        public TextMeshProUGUI HeaderText;
        public float ScrollScale;
        public GameObject Divider;

        // SFX
        public AudioSource AudioSource;
        public AudioClip Kachunk;
        public AudioClip VictoryBonus;
        public AudioClip StatusIn;
        public string WwiseKachunk;
        public string WwiseVictoryBonus;
        public string WwiseStatusIn;

        public Sprite BattleCompleteStamp;
        public Sprite TowersDestroyedStamp;
        public Sprite VictoryBonusStamp;

        public FactionInfoList FactionInfoList;
        public StatueData StatueData;
        public MaskData MaskData;

        public List<GameObject> ObjectsToHide;
        public int TestRewardUnlockLevel;

        /// <summary>
        /// One entry per visible seat, in hierarchy order. Index i matches Seats[i] and
        /// m_godData[i].
        /// </summary>
        private EndOfMatchPlayerComponents[] m_seatComponents;

        private PaperScroll m_scroll;
        const int NUM_SEATS = 2;

        public float TimeForRewards { get; private set; }

        private GodData[] m_godData = new GodData[NUM_SEATS];

        private MenuSetup m_setup;
        private RewardCardBehaviour m_currentRewardCardDisplayed;
        /// <summary>
        /// Timed actions for the reward sequence, advanced only from Update.
        /// </summary>
        private DelayedActionHandler m_delayedAction = new DelayedActionHandler();

        /// <summary>
        /// Uses the end-of-match prefab registered with ControllerManager.
        /// </summary>
        public static PaperScroll Create(Transform parent, MenuSetup setup) {
            return Create(ControllerManager.Instance.Controllers.EndOfMatchController, parent, setup);
        }

        /// <summary>
        /// Existing scrolls are closed first. The scroll is built before _init, because the actions
        /// _init schedules use m_scroll. Callers receive the scroll, not the controller.
        /// </summary>
        public static PaperScroll Create(EndOfMatchController prefab, Transform parent, MenuSetup setup) {
            ScrollManager.Instance.CloseRemoveAllScrolls();
            EndOfMatchController menu = Instantiate(prefab);
            var paperScroll = menu._initPaperScroll(parent);
            menu._init(setup);

            return paperScroll;
        }

        /// <summary>
        /// The scroll starts hidden and is only opened by DoOpenScroll after ScrollOpenDelay.
        /// </summary>
        private PaperScroll _initPaperScroll(Transform parent) {
            m_scroll = Instantiate(PaperScrollPrefab);
            m_scroll.PushPage(this);
            m_scroll.gameObject.name = "EndOfMatchPaperScroll";
            m_scroll.transform.SetParent(parent);
            m_scroll.Show(false);
            _positionScroll(m_scroll);
            return m_scroll;
        }

        private void _init(MenuSetup setup) {
            m_setup = setup;

            // The prefab holds one seat panel. For two seats it is cloned under the same parent
            // and the components are queried again, giving two entries, or one with DoOnly1stSeat.
            m_seatComponents = GetComponentsInChildren<EndOfMatchPlayerComponents>();

            if (!setup.DoOnly1stSeat) {
                Instantiate(m_seatComponents[0].gameObject, m_seatComponents[0].transform.parent);
            } else {
                Divider.SetActive(false);
            }

            m_seatComponents = GetComponentsInChildren<EndOfMatchPlayerComponents>();

            m_godData = new GodData[m_seatComponents.Length];
            for (int i = 0; i < m_seatComponents.Length; ++i) {
                m_godData[i] = new GodData { VisualMatchXp = 0, VisualLevel = 0 };
            }

            // The saved profile is updated here at once, independent of the animated sequence
            // scheduled below.
            _awardXpLocalGod();

            _setupComponents();
            _setupRewardActions();

            // Both delays count from this call, since the handler advances only in Update.
            m_delayedAction.Add(DoMoveCamera, MoveCameraDelay);
            m_delayedAction.Add(DoOpenScroll, ScrollOpenDelay);

            HeaderText.SetLocTerm(_getWinTerm());
        }

        /// <summary>
        /// Seats must be non-empty, or Max throws. Checks run in priority order, and any forfeit
        /// wins over the tower counts. With MaxTowers 3, counts 3 and 0 give Domination, 3 and 1
        /// give Decisive, and 2 and 1 give WinWin.
        /// </summary>
        private string _getWinTerm() {
            int maxTowersDestroyed = m_setup.Seats.Max(p => p.TowersDestroyed);
            int minTowersDestroyed = m_setup.Seats.Min(p => p.TowersDestroyed);

            bool forfeited = m_setup.Seats.Exists(si => si.IsForfeit);
            if (forfeited)
                return "MNU_WinForfeit";

            if (minTowersDestroyed == 0 && maxTowersDestroyed == m_setup.MaxTowers)
                return "MNU_WinDomination";

            if (maxTowersDestroyed == m_setup.MaxTowers)
                return "MNU_WinDecisive";

            return "MNU_WinWin";
        }

        /// <summary>
        /// Fills each panel's name, score, unit animation and team tint. Status and level-up boxes
        /// start hidden until the reward sequence turns them on.
        /// </summary>
        private void _setupComponents() {
            for (int i = 0; i < m_seatComponents.Length; ++i) {
                MenuSetup.SeatInfo seat = m_setup.Seats[i];
                var components = m_seatComponents[i];

                FactionInfoList.FactionInfo fi = FactionInfoList.FactionInfos[seat.Faction];
                // Team colors are looked up by seat index, while the unit cells below use the
                // seat's TeamColor.
                TeamColors teamInfo = PlayerDataList.GetTeamColors(i);

                components.PlayerNameText.SetLocTerm(teamInfo.PlayerColorLoc);
                // The term is built from the seat index, so seat 1 gets "MNU_PlayerName1".
                string term = "MNU_PlayerName" + i;
                components.PlayerNameText.SetLocTerm(term);

                _setActive(false, components.StatusBox, components.LevelUpBox);

                TextMeshProUGUI upValue = components.ScoreText;

                if (upValue) {
                    upValue.text = seat.TowersDestroyed.ToString();
                }

                SpriteListAnim reasonSprite = components.UnitImage;
                if (reasonSprite) {
                    FactionInfoList.FactionInfo.PerColor perColorInfo = fi.GetPerColorInfo(seat.TeamColor);
                    if (perColorInfo != null) {
                        var idleCells = perColorInfo.UIWinUnitCell;
                        var warnCells = perColorInfo.UILoseUnitCells;
                        // The winning seat shows the win cells and the other seat shows the lose
                        // cells. Without per-color info the cells are left as they were but still
                        // reset.
                        reasonSprite.Cells = m_setup.WinnerSeat == i ? idleCells : warnCells;
                    }

                    reasonSprite.ResetCells();
                }

                for (int j = 0; j < components.TeamColored.Length; j++) {
                    components.TeamColored[j].color = seat.Color;
                }
            }
        }

        /// <summary>
        /// Null entries are skipped.
        /// </summary>
        private static void _setActive(bool active, params GameObject[] gos) {
            for (int i = 0; i < gos.Length; ++i) {
                var go = gos[i];
                if (go != null) {
                    go.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Only seats flagged IsLocal have XP written. AI and remote seats are displayed but never
        /// saved.
        /// </summary>
        private void _awardXpLocalGod() {
            for (int i = 0; i < m_seatComponents.Length; ++i) {
                MenuSetup.SeatInfo seat = m_setup.Seats[i];
                if (seat.IsLocal) {
                    bool bWinner = (i == m_setup.WinnerSeat);
                    int towersDestroyed = m_setup.Seats[i].TowersDestroyed;
                    _awardXpLocalGod(Rewards, GodLevels, towersDestroyed, m_setup.MaxTowers, bWinner, seat);
                }
            }
        }

        /// <summary>
        /// Computes the match XP and saves the result. For example, StartXp 80, a gain of 50 and a
        /// next level needing 100 give newXp 130, which is at least 100, so 30 carries over and the
        /// level is incremented. The requirement is subtracted once, so at most one level is gained
        /// per match here.
        /// </summary>
        private static void _awardXpLocalGod(XpRewards rewards, GodLevels godLevels, int destroyedTowers, int maxTowers, bool winner, MenuSetup.SeatInfo seatInfo) {
            PlayerProfile playerProfile = PlayerProfile.CurrentPlayer;
            int gainedXP = rewards.GetTotalXpReward(destroyedTowers, maxTowers, winner, seatInfo.IsForfeit);

            int startXp = seatInfo.StartXp;
            GodLevels.UserLevel curLevel = godLevels.GetLevel(seatInfo.StartLevel);
            GodLevels.UserLevel nextLevel = godLevels.GetLevel(seatInfo.StartLevel + 1);

            // Starts as the current level's requirement and is replaced by the next level's when
            // one exists.
            int xpRequiredForLevel = curLevel.XpRequiredPerLevel;
            // Early out if we are already on max level
            if (XPAndLevel.IsMaxLevel(godLevels, curLevel.Level))
                return;

            if (nextLevel != null) {
                xpRequiredForLevel = nextLevel.XpRequiredPerLevel;
            }

            int newXp = startXp + gainedXP;

            bool bLevelUp = false;
            if (newXp >= xpRequiredForLevel) {
                newXp -= xpRequiredForLevel;
                bLevelUp = true;
            }

            //if the bLevelUp xp is greater than the max level than reset the xp to zero;            
            if (bLevelUp && XPAndLevel.IsMaxLevel(godLevels, playerProfile.Level + 1)) {
                newXp = 0;
            }

            if (bLevelUp) {
                playerProfile.IncrementLevel();
            }
            // The in-level XP left after any level-up is passed to the profile, then all settings
            // are saved.
            playerProfile.AwardDivinityPoints(newXp);
            playerProfile.SaveAllSettings();
        }

        /// <summary>
        /// Writes the reason text, then advances the bar through _addVisualXp, then swaps the stamp
        /// sprite and fires the same animator trigger id that _playShake plays. StatusBox must
        /// carry an Image and an Animator.
        /// </summary>
        private void _doVisualReward(EndOfMatchPlayerComponents components, int xp, int seatIndex, Sprite stampImage, string term, params object[] locParam) {
            TextMeshProUGUI reasonText = components.StatusText;
            if (reasonText) {
                reasonText.SetLocTerm(term, locParam);
            }

            _addVisualXp(components, xp, seatIndex);

            components.StatusBox.GetComponent<Image>().sprite = stampImage;
            components.StatusBox.GetComponent<Animator>().SetTrigger(-1245242554);
        }

        /// <summary>
        /// Runs only when TotalXpText and XPBar are set, and hides the bar for seats that show no
        /// status. It seeds GodData with the seat's pre-match level and XP, which _addVisualXp then
        /// advances.
        /// </summary>
        private void _initXpBar(EndOfMatchPlayerComponents components, int seatIdx) {
            // set level
            TextMeshProUGUI upValue = components.TotalXpText;
            if (upValue) {
                PlayerXpBar barUp = components.XPBar;
                if (barUp) {
                    barUp.GodLevels = GodLevels;
                    var seat = m_setup.Seats[seatIdx];
                    bool showBox = _shouldShowStatusBox(seatIdx);
                    barUp.gameObject.SetActive(showBox);
                    if (showBox) {
                        // Stays at a full bar when there is no next level.
                        float startXpRatio = 1f;
                        int startXp = seat.StartXp;
                        GodLevels.UserLevel curLevel = GodLevels.GetLevel(seat.StartLevel);
                        GodLevels.UserLevel nextLevel = GodLevels.GetLevel(seat.StartLevel + 1);
                        int xpRequiredForLevel = curLevel.XpRequiredPerLevel;

                        if (nextLevel != null) {
                            startXpRatio = GodLevels.GetXPRatioRequiredForLevel(startXp, curLevel.Level);
                            xpRequiredForLevel = nextLevel.XpRequiredPerLevel;
                        }

                        if (XPAndLevel.IsMaxLevel(GodLevels, curLevel.Level)) {
                            upValue.SetLocTerm("MNU_MaxLevel");
                            //reached the max level so forces to 100%
                            startXpRatio = 1f;
                        } else {
                            upValue.SetLocTerm("MNU_XpReward", "XP", startXp + "/" + xpRequiredForLevel);
                        }

                        barUp.Init(startXpRatio, curLevel.Level, 1f, seat.Color);

                        var godData = m_godData[seatIdx];
                        godData.VisualMatchXp = seat.StartXp;
                        godData.VisualLevel = seat.StartLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Advances a seat's displayed XP by xp and animates the bar. When GetNewBasedOn reports a
        /// level different from VisualLevel, the ratio becomes about 1 (a full bar) plus the
        /// fraction into the new level, and GodData moves to that level. Does nothing unless all
        /// three UI parts exist.
        /// </summary>
        private void _addVisualXp(EndOfMatchPlayerComponents components, int xp, int seatIndex) {
            TextMeshProUGUI textXp = components.XpText;
            PlayerXpBar barUp = components.XPBar;
            TextMeshProUGUI upValue = components.TotalXpText;

            if (textXp && barUp && upValue) {
                var godData = m_godData[seatIndex];

                int oldLevel = godData.VisualLevel;
                textXp.SetLocTerm("MNU_XpRewardWithPlus", "XP", xp.ToString());

                // Defaults to a full bar when there is no next level.
                float ratioXP = 1f;
                int curMatchXp = godData.VisualMatchXp + xp;
                GodLevels.UserLevel curLevel = GodLevels.GetLevel(godData.VisualLevel);
                GodLevels.UserLevel nextLevel = GodLevels.GetLevel(godData.VisualLevel + 1);
                int xpRequiredForLevel = curLevel.XpRequiredPerLevel;

                // we are on max level so early out
                if (XPAndLevel.IsMaxLevel(GodLevels, curLevel.Level)) {
                    return;
                }

                if (nextLevel != null) {
                    ratioXP = GodLevels.GetXPRatioRequiredForLevel(curMatchXp, curLevel.Level);
                    xpRequiredForLevel = nextLevel.XpRequiredPerLevel;
                }

                XPAndLevel nextLevelXp = XPAndLevel.GetNewBasedOn(GodLevels, godData.VisualMatchXp, xp, curLevel.Level);

                int startXp = godData.VisualMatchXp;
                int finalXp = godData.VisualMatchXp + xp;
                int startXpPerLevel = xpRequiredForLevel;

                int animStartXP = startXp;
                int animStartXPPerLevel = startXpPerLevel;

                // When the next level is the maximum, the ratio is held just under 1 and the
                // animation end is clamped to the requirement.
                if (XPAndLevel.IsMaxLevel(GodLevels, nextLevel.Level)) {
                    ratioXP = 1 - 0.0001f;
                    finalXp = xpRequiredForLevel;
                }

                // Stored before the level check. On a level-up it is overwritten with the XP
                // inside the new level.
                godData.VisualMatchXp = curMatchXp;
                int newLevel = oldLevel;

                bool bLevelUp = false;
                if (oldLevel != nextLevelXp.Level) {
                    bLevelUp = true;
                    // A ratio in (0.999, 1) becomes 1.001, and any other ratio becomes exactly 1,
                    // before the new level's fraction is added.
                    if (ratioXP > 1 - 0.001f && ratioXP < 1f) {
                        ratioXP = 1 + 0.001f; // SQUISH so it fills the bar, for level -up
                    } else {
                        ratioXP = 1;
                    }
                    float nextLevelRatio = 0; //if max level

                    newLevel = nextLevelXp.Level;
                    curMatchXp = nextLevelXp.XP;
                    godData.VisualMatchXp = curMatchXp;
                    godData.VisualLevel = newLevel;

                    GodLevels.UserLevel nextNextLevel = GodLevels.GetLevel(nextLevelXp.Level + 1);
                    if (nextNextLevel != null) {
                        nextLevelRatio = GodLevels.GetXPRatioRequiredForLevel(nextLevelXp.XP, nextLevelXp.Level);
                        xpRequiredForLevel = nextNextLevel.XpRequiredPerLevel;
                    }

                    ratioXP = ratioXP + nextLevelRatio; // how much into the next bar

                    animStartXP = curMatchXp;  // how much into the next bar
                    animStartXPPerLevel = xpRequiredForLevel;
                }

                barUp.SetXpValue(ratioXP);
                // On a level-up the level is not set here. Only SetXpValue and SetAnimXP receive
                // the change.
                if (!bLevelUp)
                    barUp.SetLevel(newLevel);

                // Gets the old level's start XP, end XP and requirement, then the requirement and
                // starting XP for the new level. These equal the old values when there is no
                // level-up.
                barUp.SetAnimXP(startXp, finalXp, startXpPerLevel, animStartXPPerLevel, animStartXP);
            }
        }

        private void _playAudio(AudioClip clip) {
            AudioSource.PlayOneShot(clip);
        }

        private void _playWwiseAudio(string eventName) {
            // The Wwise event is posted on this controller's GameObject.
            AkSoundEngine.PostEvent(eventName, gameObject);
        }

        /// <summary>
        /// Places the scroll at ScrollHeight above the world origin, facing along the normalized
        /// direction from the camera to that point after ToV3XZ. It also applies ScrollScale
        /// uniformly.
        /// </summary>
        private void _positionScroll(PaperScroll endOfMatchScroll) {
            if (!AutoPositionScroll)
                return;

            Vector3 cameraPos = Camera.main.transform.position;
            Vector3 worldPoint = Vector3.up * ScrollHeight;
            Vector3 normal = (worldPoint - cameraPos).ToV3XZ().normalized;

            endOfMatchScroll.transform.position = worldPoint;
            endOfMatchScroll.transform.forward = normal;
            endOfMatchScroll.transform.localScale = Vector3.one * ScrollScale;
        }

        override public void Awake() {
            base.Awake();
            // Picks up a parent scroll if there is one. Create overwrites this through
            // _initPaperScroll.
            m_scroll = GetComponentInParent<PaperScroll>();
        }

        override public void Update() {
            base.Update();

            if (m_scroll) {
                // Repositioned every frame so the scroll keeps facing the camera as it moves.
                _positionScroll(m_scroll);
            }

            // Uses scaled frame time, so the reward timeline follows Time.timeScale.
            m_delayedAction.UpdateDelayedActions(Time.deltaTime);
        }

        public override bool IsModal() { return true; }

        /// <summary>
        /// Each call adds another listener. The button is activated one second after the call.
        /// </summary>
        public void AddCloseButton(Action onClick) {
            CloseMenuButton.onClick.AddListener(() => {
                onClick();
            });

            m_delayedAction.Add(() => {
                CloseMenuButton.gameObject.SetActive(true);
            }, 1f);
        }

        [Button]
        void DoOpenScroll() {
            if (m_scroll) {
                m_scroll.Open(null);
            }
        }

        [Button]
        void DoMoveCamera() {
            // The camera is only locked when the setup asks for it and the local player has no
            // lock yet.
            if (m_setup.MoveCamera && Player.LocalPlayer.CameraLock == null) {
                m_scroll.LockCameraIfNonVR(14f, false);
            }
        }

        [Button]
        private void _activateStatusBoxes() {
            for (int i = 0; i < m_seatComponents.Length; ++i) {
                EndOfMatchPlayerComponents components = m_seatComponents[i];
                if (_shouldShowStatusBox(i)) {
                    if (components.StatusBox) {
                        components.StatusBox.SetActive(true);
                    }
                }
            }
        }

        private bool _shouldShowStatusBox(int seatIdx) {
            MenuSetup.SeatInfo seat = m_setup.Seats[seatIdx];
            // This gates the XP bar, the reward timeline and the status boxes. Only human,
            // non-forfeit seats pass, and only when level-up display is on.
            return !seat.IsAI && !seat.IsForfeit && m_setup.DoLevelUp;
        }

        private void _destroyRewardDisplay() {
            if (m_currentRewardCardDisplayed != null) {
                m_currentRewardCardDisplayed.Kill();
                // The field is cleared after destroying, so a second call does nothing.
                Destroy(m_currentRewardCardDisplayed.gameObject);
                m_currentRewardCardDisplayed = null;
            }
        }

        private void _hideScrollObjects() {
            for (int i = 0; i < ObjectsToHide.Count; ++i) {
                ObjectsToHide[i].SetActive(false);
            }
        }

        /// <summary>
        /// Builds each seat's reward timeline with its own running delay, which starts at
        /// DurationPerReward. Each step is scheduled at the current delay, which then advances.
        /// With DurationPerReward 2, a shown winning seat with towers and no unlock gets rewards at
        /// 2, 4 and 6 and ends at 8, so with ScrollOpenDelay 1.5 TimeForRewards is 9.5. startDelay
        /// has two entries, so at most two seat panels are supported.
        /// </summary>
        private void _setupRewardActions() {
            float[] startDelay = { DurationPerReward, DurationPerReward };

            for (int i = 0; i < m_seatComponents.Length; ++i) {
                var seatIdx = i;
                var components = m_seatComponents[seatIdx];

                MenuSetup.SeatInfo seatInfo = m_setup.Seats[seatIdx];
                // Accumulates the whole XP gain for this match: played match, plus towers, plus
                // victory.
                int oldXp = Rewards.PlayedMatch; //local variable so we can modify it

                if (!_shouldShowStatusBox(seatIdx)) {
                    startDelay[seatIdx] += DurationPerReward;
                } else {
                    if (m_setup.DoOnly1stSeat) {
                        m_delayedAction.Add(() => {
                            _instantiateTrialReward(components);
                        }, startDelay[seatIdx]);
                        // The trial panel holds the seat for four reward durations before its
                        // status box appears.
                        startDelay[seatIdx] += 4 * DurationPerReward;
                    }

                    m_delayedAction.Add(delegate () {
                        _activateStatusBoxes();
                        _initXpBar(components, seatIdx);
                        _doVisualReward(components, Rewards.PlayedMatch, seatIdx, BattleCompleteStamp, "MNU_BattleComplete");
                        _playWwiseAudio(WwiseStatusIn);
                    }, startDelay[seatIdx]);
                    startDelay[seatIdx] += DurationPerReward;

                    int towersDestroyed = seatInfo.TowersDestroyed;
                    int xpForTower = Rewards.GetTotalXpForTowersDestroyed(towersDestroyed, m_setup.MaxTowers);
                    if (towersDestroyed > 0) {
                        oldXp += xpForTower;
                        m_delayedAction.Add(() => {
                            _doVisualReward(components, xpForTower, seatIdx, TowersDestroyedStamp, "MNU_TowersDestroyed", "COUNT", towersDestroyed);
                            _playWwiseAudio(WwiseKachunk);
                        }, startDelay[seatIdx]);
                    }
                    // The delay advances even when no tower reward is scheduled, so each step
                    // keeps a fixed slot.
                    startDelay[seatIdx] += DurationPerReward;

                    if (m_setup.WinnerSeat == seatIdx) {
                        //Give them bonus xp when they get victory
                        oldXp = oldXp + Rewards.VictoryBonus;
                        m_delayedAction.Add(() => {
                            _doVisualReward(components, Rewards.VictoryBonus, seatIdx, VictoryBonusStamp, "MNU_VictoryBonus");
                            _playWwiseAudio(WwiseVictoryBonus);
                        }, startDelay[seatIdx]);
                    }
                    startDelay[seatIdx] += DurationPerReward;

                    // Predicts the level after the match. A special reward is only scheduled when
                    // the level rises and that level has a statue or mask.
                    XPAndLevel newLevel = XPAndLevel.GetNewBasedOn(GodLevels, seatInfo.StartXp, oldXp, seatInfo.StartLevel);
                    if (newLevel.Level > seatInfo.StartLevel && StatueData.GetStatueForLevel(newLevel.Level) != null) {
                        m_delayedAction.Add(() => {
                            // IsLocal is checked when the action fires. A non-local seat still
                            // uses up DurationPerSpecialReward but shows nothing.
                            if (seatInfo.IsLocal) {
                                _hideScrollObjects();
                                _destroyRewardDisplay();
                                _spawnRewardModel(newLevel.Level, seatInfo);
                            }
                        }, startDelay[seatIdx]);
                        startDelay[seatIdx] += DurationPerSpecialReward;
                    }
                    // A statue and a mask can both play, with the mask after the statue. Each one
                    // replaces the previous card through _destroyRewardDisplay.
                    if (newLevel.Level > seatInfo.StartLevel && MaskData.GetMaskForLevel(newLevel.Level) != null) {
                        m_delayedAction.Add(() => {
                            if (seatInfo.IsLocal) {
                                _hideScrollObjects();
                                _destroyRewardDisplay();
                                _spawnRewardMask(newLevel.Level);
                            }
                        }, startDelay[seatIdx]);
                        startDelay[seatIdx] += DurationPerSpecialReward;
                    }
                }
            }
            // The longest seat timeline plus ScrollOpenDelay.
            TimeForRewards = startDelay.Max() + ScrollOpenDelay;
        }

        /// <summary>
        /// The panel is always created and shown, but Init runs only when both the trials and
        /// active-room instances exist.
        /// </summary>
        private void _instantiateTrialReward(EndOfMatchPlayerComponents components) {
            TrialRewardPanel trialRewardPanel = Instantiate(TrialRewardPrefab, components.TrialRewardLocator);
            trialRewardPanel.gameObject.SetActive(true);
            trialRewardPanel.transform.position = components.TrialRewardLocator.position;

            var theTrials = TheTrialsInstance.Instance;
            if (theTrials != null && ActiveRoomState.Instance != null) {
                var roomState = theTrials.CurrentTrial;
                var originalMatchData = theTrials.OldMatchResult;
                var newMatchData = theTrials.NewMatchResult;

                trialRewardPanel.Init(roomState, originalMatchData, newMatchData, m_setup.RoundNumber);
            }
        }

        /// <summary>
        /// Requires m_scroll. The card is parented to the scroll's RewardLocator and kept so the
        /// next reward or _destroyRewardDisplay removes it.
        /// </summary>
        private void _spawnRewardModel(int level, MenuSetup.SeatInfo seatInfo) {
            if (m_scroll) {
                m_currentRewardCardDisplayed = Instantiate(RewardCard, m_scroll.RewardLocator.transform);
                m_currentRewardCardDisplayed.SpawnRewardModel(level, seatInfo.Color);
            }
        }

        private void _spawnRewardMask(int level) {
            if (m_scroll) {
                m_currentRewardCardDisplayed = Instantiate(RewardCard, m_scroll.RewardLocator.transform);
                m_currentRewardCardDisplayed.SpawnRewardMask(level);
            }
        }

        [Button]
        void _spawnTestReward() {
            _spawnRewardModel(TestRewardUnlockLevel, m_setup.Seats[0]);
        }

        [Button]
        void _playIn() {
            _playAnimOnStatusBoxes(-899110164);
        }

        [Button]
        void _playShake() {
            _playAnimOnStatusBoxes(-1245242554);
        }

        /// <summary>
        /// Plays the state on every seat's status box that exists, whether or not it is active.
        /// </summary>
        private void _playAnimOnStatusBoxes(int animHash) {
            for (int i = 0; i < m_seatComponents.Length; ++i) {
                EndOfMatchPlayerComponents components = m_seatComponents[i];
                if (components.StatusBox != null) {
                    components.StatusBox.GetComponent<Animator>().Play(animHash);
                }
            }
        }

        [Conditional("UNITY_EDITOR")]
        void _log(string s) {
        }
    }
}
