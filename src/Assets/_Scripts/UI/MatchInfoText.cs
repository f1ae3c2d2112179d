/*
 * Drives an in-world 3D match display: a countdown timer built from digit prefabs, animated
 * message text, per-seat score digits, faction banners and a ready button, all shown and hidden
 * through the IInfoMessageDisplay calls. Each frame, Update turns the message, the score block and
 * the timer toward the main camera around the vertical axis, and polls the message animator to
 * learn when its intro animation has reached the loop state. Start has to run before any timer,
 * score or ready-button call, because it caches the HUD controller, the colon's edge coordinates,
 * the two score materials and the ready button those calls use. A shared pause flag decides
 * whether a newly shown message is spawned active, and PauseGame and ResumeGame toggle whichever
 * message is current.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using RALRENOR.Net;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using Sirenix.OdinInspector;
using RALRENOR.UI.Controllers;
using System.Collections.Generic;
using RALRENOR.Audio;

namespace RALRENOR.UI
{
    public partial class MatchInfoText : SerializedMonoBehaviour, IInfoMessageDisplay {
        #region Public Variables
        public Light TextLight;
        public Transform TimerPosition;
        /// <summary>
        /// Indexed by digit value: DigitsText[n] is the prefab that draws n. Every timer digit and
        /// score value is used directly as an index, so each must lie within the array's length.
        /// </summary>
        public GameObject[] DigitsText;
        public GameObject ColonText;
        public Transform MinutesTransform;
        public Transform SecondsTensTransform;
        public Transform ReadyButtonTransform;
        public Transform PlayerScoreTransform;
        public Transform EnemyScoreTransform;
        public Transform ScoreTransform;
        public Material ScoreMaterialBase;
        public GameObject ReadyButtonPrefab;
        /// <summary>
        /// Banners for the first player's faction, parented under LeftPlayerLocation; the
        /// dictionary below supplies the second player's banner on the right.
        /// </summary>
        public Dictionary<Faction, GameObject> FactionTextPrefabs;
        public Dictionary<Faction, GameObject> FactionTextRightPrefabs;
        /// <summary>
        /// A scene object that is reused as the current message rather than instantiated, which is
        /// why HideMessage compares against it by reference.
        /// </summary>
        public GameObject FactionChoicesParent;
        public Transform LeftPlayerLocation;
        public Transform RightPlayerLocation;
        public Transform TextObjectsParent;
        public Transform NonTextObjects;
        #endregion

        #region Private Variables
        /// <summary>
        /// Slot 0 holds the minutes digit, slot 1 the seconds tens and slot 2 the seconds ones;
        /// below ten seconds, slot 2 alone holds the single countdown digit.
        /// </summary>
        private GameObject[] m_timerDigits = new GameObject[3];
        /// <summary>
        /// The digit each slot currently shows, with -1 meaning empty, so _setTimer rebuilds only
        /// the slots whose digit changed.
        /// </summary>
        private int[] m_timerDigitNumbers = new int[] { -1, -1, -1 };
        /// <summary>
        /// The last whole value drawn; -1 never equals a real value, so the next _setTimer call
        /// always redraws.
        /// </summary>
        private int m_currTimerValueBeingShown = -1;
        /// <summary>
        /// Starting at -1 makes the first RefreshTowerScore with both players present always build
        /// the score digits.
        /// </summary>
        private int m_playerScoreValue = -1;
        private int m_enemyScoreValue = -1;
        private GameObject m_currentMessageGO = null;
        private Animator m_currentMessageAnimator = null;
        /// <summary>
        /// Set once Update sees the message animator reach the loop state; reported by
        /// HasMessageFinishedAnimating and cleared by ShowMessage and HideMessage.
        /// </summary>
        private bool m_hasSlamAnimationFinished = false;
        private bool m_hasSlamAnimationStarted = false;
        private bool m_paused = false;
        /// <summary>
        /// X coordinates of the colon's left and right edges in TimerPosition space, filled by
        /// _getColonRightAlignCoord and used to place digits on either side of it.
        /// </summary>
        private float m_colonRightAlignCoord = 0.0f;
        private float m_colonLeftAlignCoord = 0.0f;
        private HUDController m_hud = null;
        private float m_currTimerValue = 0.0f;
        private bool m_isShowingTimer = false;
        private GameObject m_playerScore = null;
        private GameObject m_enemyScore = null;
        private Transform m_playerTransform;
        private Transform m_enemyTransform;
        private Message m_currMessage;
        private Material m_playerScoreMat;
        private Material m_enemyScoreMat;
        private GameObject m_leftFactionObject;
        private GameObject m_rightFactionObject;
        private ReadyButton m_readyButton;
        private MeshRenderer[] m_meshRenderers;
        /// <summary>
        /// Renderers that ToggleVisibility turned off, so that showing again restores exactly those
        /// and leaves alone any that were already off.
        /// </summary>
        private List<MeshRenderer> m_meshesToReenable;
        #endregion

        /// <summary>
        /// Reads the current match's mode settings on every access; ShowTowerScore uses it to
        /// decide whether the 3D score appears at all.
        /// </summary>
        public static GameModeData GameModeData
        {
            get { return GameManager.Instance.MatchSettings.ModeData; }
        }

        /// <summary>
        /// Each value is turned into a prefab by TextObjects.GetTextPrefab in ShowMessage.
        /// </summary>
        public enum Message {
            WaitingForPlayers,
            Round1Begin,
            Round2Begin,
            Round3Begin,
            PrepareForWar,
            War,
            RoundOver,
            YouWin,
            YouLose,
            GameOver,
            SuddenDeath,
            KingIsFound,
            KingHasFled,
            FindTheKing,
            FirstToFall,
            DestroyStrongholdsInOrder,
        }

        #region Unity Functions
        public void Awake() {
            _hideAllText();
        }

        /// <summary>
        /// m_hud is assigned only when an ActiveRoomState instance exists, and every _setTimer call
        /// passes through it.
        /// </summary>
        public void Start() {
            if (ActiveRoomState.Instance != null) {
                m_hud = HUDController.Instance;
            }

            _getColonRightAlignCoord();
            m_playerScoreMat = MaterialCacheManager.Instance.GetCachedMaterial(ScoreMaterialBase, "playerMat");
            m_enemyScoreMat = MaterialCacheManager.Instance.GetCachedMaterial(ScoreMaterialBase, "enemyMat");
            m_playerTransform = PlayerScoreTransform;
            m_enemyTransform = EnemyScoreTransform;
            _createReadyButton();

            // The true argument also collects renderers on inactive children, so ToggleVisibility
            // can record and disable them too.
            m_meshRenderers = TextObjectsParent.GetComponentsInChildren<MeshRenderer>(true);
            m_meshesToReenable = new List<MeshRenderer>();
        }

        public void Update() {
            _updateTextLight();
            if (m_currentMessageGO != null) {
                _faceCameraOnYAxis(m_currentMessageGO.transform);
            }
            // The score is recomputed every frame while it is visible, but RefreshTowerScore
            // rebuilds objects only when a seat's score has changed.
            if (ScoreTransform.gameObject.activeSelf)
            {
                RefreshTowerScore();
                _faceCameraOnYAxis(ScoreTransform);
            }
            // With negate set, TimerPosition's forward points away from the camera; the digits
            // carry a 180-degree local rotation under it.
            _faceCameraOnYAxis(TimerPosition, true);

            // Polled each frame until the animator reports the loop state; the started flag keeps
            // this from running when no message has been shown.
            if (m_hasSlamAnimationStarted && !m_hasSlamAnimationFinished && _hasSlamFinished()) {
                m_hasSlamAnimationFinished = true;
            }
        }
        #endregion

        /// <summary>
        /// Flattens the camera direction onto the horizontal plane so the object only yaws. When
        /// the camera is within about 0.03 units horizontally (squared distance 0.001), the
        /// rotation is left unchanged rather than normalizing a near-zero vector.
        /// </summary>
        private static void _faceCameraOnYAxis(Transform t, bool negate = false) {
            Vector3 direction = Camera.main.transform.position - t.position;
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.001f) {
                direction.Normalize();
                if (negate) {
                    direction *= -1f;
                }
                t.forward = direction;
            }
        }

        #region IInfoMessageDisplay implementation
        public Transform GetReadyButtonTransform() {
            return ReadyButtonTransform;
        }

        public bool HasMessageFinishedAnimating() {
            return m_hasSlamAnimationFinished;
        }

        /// <summary>
        /// Only ShowTimer arms m_isShowingTimer, so SetTimer calls before it, or after the timer
        /// has run out, are ignored.
        /// </summary>
        public void ShowTimer(int startingValue) {
            ResetTimer(startingValue);
            m_isShowingTimer = true;
        }

        /// <summary>
        /// Clearing the shown value forces _setTimer to draw startingValue even when it equals what
        /// is already on screen.
        /// </summary>
        public void ResetTimer(int startingValue) {
            m_currTimerValueBeingShown = -1;
            _setTimer(startingValue);
        }

        /// <summary>
        /// Zero is the value _setTimer treats as clearing all digits and the colon; it also
        /// forwards zero to the HUD.
        /// </summary>
        public void HideTimer() {
            _setTimer(0);
        }

        /// <summary>
        /// Rounds to the nearest second, so 4.6 shows 5 and 0.3 shows 0, which clears the display.
        /// Reaching zero or below also disarms the timer until ShowTimer is called again.
        /// </summary>
        public void SetTimer(float t) {
            if (m_isShowingTimer) {
                if (t <= 0.0f) {
                    m_isShowingTimer = false;
                }
                _setTimer((int)(t + 0.5f));
            }
        }

        /// <summary>
        /// HideMessage deactivates any previous message and resets the animation flags before the
        /// new prefab is spawned under TextObjectsParent.
        /// </summary>
        public void ShowMessage(Message msg) {
            HideMessage();

            TextObjects textObjects = GameplayDataManager.Instance.Data.GetTextObjects();
            if (m_currentMessageGO) {
                Destroy(m_currentMessageGO);
            }
            GameObject prefab = textObjects.GetTextPrefab(msg);
            m_currentMessageGO = GameObject.Instantiate(prefab, TextObjectsParent);
            if (m_paused) {
                m_currentMessageGO.SetActive(false);
            }
            m_currentMessageAnimator = m_currentMessageGO.GetComponent<Animator>();
            // A message shown while paused is created inactive; ResumeGame activates it later.
            m_currentMessageGO.gameObject.SetActive(!m_paused);
            m_hasSlamAnimationFinished = false;
            // Marks the intro animation as running so Update starts polling the new animator.
            m_hasSlamAnimationStarted = true;
            m_currMessage = msg;
        }

        public void HideAll() {
            HideMessage();
            HideTimer();
            HideTowerScore();
            ToggleReadyVisibility(false);
        }

        /// <summary>
        /// Ordinary message instances are deactivated here rather than destroyed.
        /// </summary>
        public void HideMessage() {
            if (m_currentMessageGO == null) {
                return;
            }

            // The faction banner is a shared scene object, so only its two instantiated faction
            // objects are destroyed, and the parent is merely deactivated.
            if (m_currentMessageGO == FactionChoicesParent) {
                Destroy(m_leftFactionObject);
                Destroy(m_rightFactionObject);
            }

            m_currentMessageGO.SetActive(false);
            m_currentMessageGO = null;
            m_currentMessageAnimator = null;
            m_hasSlamAnimationStarted = m_hasSlamAnimationFinished = false;
        }

        public bool IsShowingMessage() {
            return m_currentMessageGO != null;
        }

        public bool IsShowingScore() {
            return ScoreTransform.gameObject.activeSelf;
        }

        /// <summary>
        /// The score appears only when the match mode enables it; otherwise the call does nothing.
        /// </summary>
        public void ShowTowerScore() {
            if (GameModeData.Show3DScore) {
                ScoreTransform.gameObject.SetActive(true);
            }
        }

        public void HideTowerScore() {
            if (ScoreTransform) {
                ScoreTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only the current message is hidden here; the timer and score stay visible while paused.
        /// </summary>
        public void PauseGame() {
            if (m_currentMessageGO != null) {
                m_currentMessageGO.SetActive(false);
            }
            m_paused = true;
        }

        public void ResumeGame() {
            if (m_currentMessageGO != null) {
                m_currentMessageGO.SetActive(true);
            }
            m_paused = false;
        }

        /// <summary>
        /// Seat 0 is drawn as the player score and seat 1 as the enemy score. Nothing is drawn
        /// until GameHasBothPlayers is true.
        /// </summary>
        public void RefreshTowerScore()
        {
            if (!GameManager.Instance.GameHasBothPlayers())
            {
                return;
            }

            bool refreshPlayerScore = false;
            
            int playerReservesLeft = GameManager.Instance.GetScoreForSeat(0);
            int enemyReservesLeft = GameManager.Instance.GetScoreForSeat(1);

            // A change in either seat rebuilds both digits. For example, scores going from 3 and 2
            // to 3 and 1 destroy both objects and respawn DigitsText[3] and DigitsText[1].
            if (playerReservesLeft != m_playerScoreValue || enemyReservesLeft != m_enemyScoreValue)
            {
                _destroyCurrentScore();
                refreshPlayerScore = true;
            }
            
            if (refreshPlayerScore)
            {
                refreshPlayerScore = true;
                m_playerScoreValue = playerReservesLeft;
                m_playerScore = GameObject.Instantiate(DigitsText[m_playerScoreValue]);
                m_playerScore.transform.SetParent(m_playerTransform, false);
                // The two cached materials are shared by every score digit built for their side,
                // so setting their color here recolors those digits.
                m_playerScoreMat.color = GameManager.Instance.PlayerDataList.GetColorByIndex(0, TeamColors.ColorType.Primary);
                m_playerScore.GetComponentInChildren<MeshRenderer>().sharedMaterial = m_playerScoreMat;
            }
            if (refreshPlayerScore)
            {
                m_enemyScoreValue = enemyReservesLeft;
                m_enemyScore = GameObject.Instantiate(DigitsText[m_enemyScoreValue]);
                m_enemyScore.transform.SetParent(m_enemyTransform, false);
                m_enemyScoreMat.color = GameManager.Instance.PlayerDataList.GetColorByIndex(1, TeamColors.ColorType.Primary);
                m_enemyScore.GetComponentInChildren<MeshRenderer>().sharedMaterial = m_enemyScoreMat;
            }
        }
        private void _destroyCurrentScore()
        {
            if (m_playerScore)
            { Destroy(m_playerScore); }
            if (m_enemyScore)
            { Destroy(m_enemyScore); ; }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Called from Awake, so the colon begins hidden until the timer draws a value of ten or
        /// more.
        /// </summary>
        private void _hideAllText() {
            if (m_currentMessageGO) {
                Destroy(m_currentMessageGO);
            }
            ColonText.SetActive(false);
        }

        private void _updateTextLight() {
            // The light points from the camera toward the timer horizontally, and keeps its last
            // direction when the camera is almost directly above or below it.
            Vector3 look_direction = TimerPosition.position - Camera.main.transform.position; // make it always face the player
            look_direction.y = 0f;
            if (look_direction.sqrMagnitude > 0.001f) {
                TextLight.transform.forward = look_direction;
            }
        }

        /// <summary>
        /// Compares layer 0's full state path hash against the loop state. The intro counts as
        /// finished once the animator has moved into that state.
        /// </summary>
        private bool _hasSlamFinished() {
            return m_currentMessageAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.TextLoop");
        }

        private void _setTimer(int iNum) {
            // The HUD receives every value, even repeats that are skipped below.
            m_hud.SetTimer(iNum);
            if (iNum == m_currTimerValueBeingShown) {
                return;
            } else if (iNum == 0) {
                m_timerDigitNumbers[0] = m_timerDigitNumbers[1] = m_timerDigitNumbers[2] = -1;
                ColonText.SetActive(false);
                _destroyTimer();
                return;
            }

            m_currTimerValueBeingShown = iNum;
            // Below ten seconds, every slot is cleared and a single red digit is drawn centered at
            // TimerPosition, with no colon.
            if (iNum < 10) {
                ColonText.SetActive(false);
                for (int i = 0; i < 3; ++i) {
                    if (m_timerDigits[i] != null) {
                        Destroy(m_timerDigits[i]);
                        m_timerDigits[i] = null;
                        m_timerDigitNumbers[i] = -1;
                    }
                }
                m_timerDigits[2] = Instantiate(DigitsText[iNum], TimerPosition);
                m_timerDigits[2].transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                m_timerDigits[2].transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                m_timerDigits[2].GetComponentInChildren<MeshRenderer>().material.color = Color.red;
                m_timerDigits[2].GetComponent<Animator>().Play("DigitCountdown");
                // Assumes the narrator hooks for one through nine are consecutive: iNum 3 plays
                // One + 2.
                Narrator.Instance.Play(NarratorAudioPlayer.Hook.One + (iNum - 1));
            } else {
                if (iNum == 10) {
                    Narrator.Instance.Play(NarratorAudioPlayer.Hook.Ten);
                }
                Color timerColor = TimerColor;
                ColonText.SetActive(true);
                // Splits the total seconds into one minutes digit and two seconds digits. For
                // example, 75 gives 1, 7 and 5 when read as 1:15, that is minutes 1, seconds tens
                // 1 and seconds ones 5. Values of 600 or more make the minutes index pass nine.
                int minutesTens = iNum / 60;
                int secondsTot = iNum % 60;
                int secondsTens = secondsTot / 10;
                int secondsOnes = secondsTot % 10;
                int[] newDigits = new int[] { minutesTens, secondsTens, secondsOnes };
                // Each slot is respawned only when its digit value changes, so during a countdown
                // usually only the ones digit is rebuilt.
                if (m_timerDigitNumbers[0] != newDigits[0]) {
                    if (m_timerDigits != null && m_timerDigits[0] != null) {
                        Destroy(m_timerDigits[0]);
                    }
                    m_timerDigits[0] = Instantiate(DigitsText[newDigits[0]]);
                    m_timerDigitNumbers[0] = newDigits[0];
                }
                if (m_timerDigitNumbers[1] != newDigits[1]) {
                    if (m_timerDigits != null && m_timerDigits[1] != null) {
                        Destroy(m_timerDigits[1]);
                    }
                    m_timerDigits[1] = Instantiate(DigitsText[newDigits[1]]);
                    m_timerDigitNumbers[1] = newDigits[1];
                }
                if (m_timerDigitNumbers[2] != newDigits[2]) {
                    if (m_timerDigits != null && m_timerDigits[2] != null) {
                        Destroy(m_timerDigits[2]);
                    }
                    m_timerDigits[2] = Instantiate(DigitsText[newDigits[2]]);
                    m_timerDigitNumbers[2] = newDigits[2];
                }
                // setup positions and rotations
                for (int i = 0; i < 3; ++i) {
                    m_timerDigits[i].transform.SetParent(TimerPosition);
                    Vector3 pos;
                    float dim;
                    // Digit widths come from each prefab's BoxCollider, so digits of different
                    // widths stay evenly spaced.
                    switch (i) {
                        case 0:
                            pos = MinutesTransform.transform.localPosition;
                            dim = m_timerDigits[i].GetComponent<BoxCollider>().size.x;
                            // Places the minutes digit so its right edge sits 0.1 to the left of
                            // the colon's left edge. For a colon at x 0 and width 0.2 with a digit
                            // width of 0.6, the minutes digit is centered at -0.5.
                            pos.x = m_colonRightAlignCoord - dim * 0.5f - 0.1f;
                            m_timerDigits[i].transform.localPosition = pos;
                            break;
                        case 1:
                            pos = SecondsTensTransform.localPosition;
                            dim = m_timerDigits[i].GetComponent<BoxCollider>().size.x;
                            // The seconds tens digit's left edge sits 0.1 past the colon's right
                            // edge; in the same example it is centered at 0.5.
                            pos.x = m_colonLeftAlignCoord + dim * 0.5f + 0.1f;
                            m_timerDigits[i].transform.localPosition = pos;
                            break;
                        case 2:
                            // The ones digit is chained off the tens digit, so slot 1 must already
                            // be placed. In the example it lands at 0.5 + 0.3 + 0.1 + 0.3 = 1.2.
                            pos = m_timerDigits[1].transform.localPosition;
                            pos.x += m_timerDigits[1].GetComponent<BoxCollider>().size.x * 0.5f;
                            dim = m_timerDigits[i].GetComponent<BoxCollider>().size.x;
                            pos.x += 0.1f + dim * 0.5f;
                            m_timerDigits[i].transform.localPosition = pos;
                            break;
                    }
                    // Every pass reapplies parent, position, rotation and color to all three
                    // slots, including slots that were not respawned.
                    m_timerDigits[i].transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                    m_timerDigits[i].GetComponentInChildren<MeshRenderer>().material.color = timerColor;
                }
            }
        }

        /// <summary>
        /// Without a BoxCollider on the colon, both edge coordinates stay at 0, so the digits are
        /// spaced around x 0 instead.
        /// </summary>
        private void _getColonRightAlignCoord() {
            BoxCollider bx = ColonText.GetComponent<BoxCollider>();
            if (bx != null) {
                m_colonLeftAlignCoord = ColonText.transform.localPosition.x + 0.5f * bx.size.x;
                m_colonRightAlignCoord = ColonText.transform.localPosition.x - 0.5f * bx.size.x;
            }
        }

        /// <summary>
        /// The slot values are reset to -1, so the next drawn value respawns every digit.
        /// </summary>
        private void _destroyTimer() {
            if (m_timerDigits != null) {
                for (int i = 0; i < m_timerDigits.Length; ++i) {
                    if (m_timerDigits[i] != null) {
                        m_timerDigitNumbers[i] = -1;
                        Destroy(m_timerDigits[i]);
                    }
                }
            }
        }
        #endregion

        #region IInfoMessageDisplay implementation
        public void SetRoundNumber(int roundNum) {
        }
        public void ShowTimerDashes() {
        }

        /// <summary>
        /// Each missing faction key is logged instead of throwing; the banner is then built only
        /// from the prefabs found.
        /// </summary>
        public void ShowFactionChoicesMessage(Faction p1Faction, Faction p2Faction) {
            if (FactionTextPrefabs.ContainsKey(p1Faction)) {
                m_leftFactionObject = GameObject.Instantiate(FactionTextPrefabs[p1Faction]);
            }
            else {
                RALRENORLog.Error("missing faction: " + p1Faction);
            }

			if (FactionTextRightPrefabs.ContainsKey(p2Faction)) { 
                m_rightFactionObject = GameObject.Instantiate(FactionTextRightPrefabs[p2Faction]);
            }
            else {
                RALRENORLog.Error("missing faction: " + p2Faction);
            }

			if (m_leftFactionObject) {
                m_leftFactionObject.transform.SetParent(LeftPlayerLocation, false);
			}
			if (m_rightFactionObject) {
                m_rightFactionObject.transform.SetParent(RightPlayerLocation, false);
			}

            // The shared parent becomes the current message, so HideMessage later destroys both
            // banners, and Update polls its animator for the loop state.
            m_currentMessageGO = FactionChoicesParent;
            m_currentMessageAnimator = FactionChoicesParent.GetComponent<Animator>();
            FactionChoicesParent.SetActive(true);
            if (m_paused) {
                m_currentMessageGO.SetActive(false);
            }
        }

        /// <summary>
        /// Skipped in the unit viewer, so m_readyButton stays null there and ToggleReadyVisibility
        /// and ToggleVisibility then have no button to use.
        /// </summary>
        private void _createReadyButton() {
            if (!UnitViewerState.InUnitViewer)
            {
                var rb = GameObject.Instantiate(ReadyButtonPrefab);
                rb.transform.SetParent(GetReadyButtonTransform(), false);
                m_readyButton = rb.GetComponent<ReadyButton>();
                rb.SetActive(false);
                Player.LocalPlayer.SetReadyButton(m_readyButton);            
            }
        }

        /// <summary>
        /// Showing is refused for a spectating local player.
        /// </summary>
        public void ToggleReadyVisibility(bool visibility) {
            if (visibility) {
                if (!Player.LocalPlayer.IsSpectating) {
                    m_readyButton.gameObject.SetActive(true);
                }
            }
            else {
                // The animated TransitionOut is used only while NonTextObjects is active in the
                // hierarchy, since Unity animators do not run on inactive objects; otherwise the
                // button is hidden at once.
                if (NonTextObjects.gameObject.activeInHierarchy) {
                    m_readyButton.TransitionOut();
                }
                else {
                    m_readyButton.HideButton();
                }
            }
        }

        public void ToggleVisibility(bool visibility) {
            if (!visibility) {
                // Only renderers that are currently on are recorded and switched off, so a second
                // hide call adds nothing to the list.
                for (int i = 0; i < m_meshRenderers.Length; i++) {
                    if (m_meshRenderers[i].enabled) {
                        m_meshesToReenable.Add(m_meshRenderers[i]);
                        m_meshRenderers[i].enabled = false;
                    }
                }
            }
            else {
                for (int i = 0; i < this.m_meshesToReenable.Count; i++) {
                    m_meshesToReenable[i].enabled = true;
                }
                m_meshesToReenable.Clear();
                // Outside the PrepareForWar state, a ready button that is still active is hidden
                // when the display comes back.
                if (GameManager.Instance.GameState != GameManager.State.PrepareForWar &&
                    m_readyButton.gameObject.activeSelf) {
                    m_readyButton.HideButton();
                }
            }
            NonTextObjects.gameObject.SetActive(visibility);
            // The ready animator is refreshed only after NonTextObjects is active again, and only
            // during PrepareForWar.
            if (visibility && GameManager.Instance.GameState == GameManager.State.PrepareForWar) {
                m_readyButton.SetAnimatorReadyStatus();
            }
        }
        #endregion

    }

}
