/*
 * Drives the in-match heads-up display: tower trackers for both seats, state text and icon, the
 * countdown clock, match and faction banners, the ready button, player names, minimap and
 * microphone indicators. HUDController keeps one static instance that game code reaches through
 * Instance, and spectator mode switches in HUDQueueController, which suppresses round and faction
 * banners while it is shown. HUDQueueController is a small per-frame state machine that polls
 * GameManager for the local god's queue position and invitation timer, and raises accept or reject
 * events when the invitation buttons are pressed. Pause and resume only disable image and toggle
 * components, so the layout stays active underneath.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using TMPro;
using RALRENOR.Net;
using RALRENOR.Audio;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using System.Text.RegularExpressions;
using System;

namespace RALRENOR.UI.Controllers
{
    // -------------------------- HUDController -----
    public class HUDController : Controller, IInfoMessageDisplay
    {
        // ===== PUBLIC METHODS =====
        public static HUDController Instance
        {
            // Returns the cached instance, or else searches with Resources.FindObjectsOfTypeAll,
            // which also finds inactive objects, so callers can reach the HUD before its Awake has
            // run; the first match found is cached.
            get
            {
                if (s_instance != null)
                {
                    return s_instance;
                }

                HUDController[] controllers = Resources.FindObjectsOfTypeAll<HUDController>();
                if (controllers != null && controllers.Length > 0)
                {
                    s_instance = controllers[0];
                }

                return s_instance;
            }
        }
        public static bool HasInstance
        {
            // Unlike Instance, this never searches, so it is false until Awake or an Instance
            // lookup has set the cache.
            get { return s_instance != null; }
        }

        public override void Awake()
        {
            // Set before base.Awake so anything the base class triggers can already reach
            // Instance.
            s_instance = this;

            base.Awake();

            // Hide all the towers to start with.
            TowerTrackerUI[][] towers = { Seat0Towers, Seat1Towers };
            for (int arrayIndex_1 = 0; arrayIndex_1 < towers.Length; arrayIndex_1++)
            {
                for (int arrayIndex_2 = 0; arrayIndex_2 < towers[arrayIndex_1].Length; arrayIndex_2++)
                {
                    // The outer index doubles as the seat number, so seat 0 towers get team 0's
                    // light color and seat 1 towers get team 1's.
                    TeamColors teamColors = PlayerDataList.GetTeamColors(arrayIndex_1);
                    towers[arrayIndex_1][arrayIndex_2].TowerFG.color = teamColors.Colors[(int)TeamColors.PlayerColor.Light];
                    towers[arrayIndex_1][arrayIndex_2].gameObject.SetActive(false);
                }
            }

            // Initialize player names to 3Q in case the AI player does countdown before the players.
            // We need the names to show before the controller is shown.
            for (int playerNumber = 0; playerNumber < 2; playerNumber++)
            {
                // Passing false for the AI flag keeps the placeholder text unfiltered.
                string placeholderName = LocalizationManager.GetTranslation("MNU_THREE_QUESTIONS");
                SetPlayerName(placeholderName, playerNumber, false);
            }

            // Every toggle change, including ones made from code through isOn, goes to
            // ReadyButtonPress.
            ButtonReady.onValueChanged.AddListener(ReadyButtonPress);
            m_readyButtonAnimator = ButtonReady.GetComponent<Animator>();

            // Showing the queue controller here starts its Update-driven state machine in the
            // Invisible state.
            if (QueueController != null)
                QueueController.Show();
        }

        public virtual void OnDestroy()
        {
            s_instance = null;
        }

        public void SetRoundNumber(int iRoundNumber)
        {
        }
		
        public void SetStateInfo(string strText, int roundNum = -1)
        {
            // The round number is zero-based internally and shown one-based: roundNum 2 fills
            // ROUND_NUMBER with "3"; any negative value shows the term with no parameter.
            if(roundNum >= 0)
            {
                StateInfoText.SetLocTerm(strText, "ROUND_NUMBER", (roundNum + 1).ToString());
            }
            else
            {
                StateInfoText.SetLocTerm(strText);
            }
            StateInfoText.gameObject.SetActive(true); 
           
        }

        public void HideStateInfo()
        {
            StateInfoText.gameObject.SetActive( false );
        }

        public void SetStateInfoImage(GameManager.State gameState)
        {
            Sprite image = GetStateInfoImage(gameState);

            // When no sprite is found the icon keeps whatever it last showed; HideStateImage is
            // the only way shown here to clear it.
            if(image)
            {
                StateInfoIcon.gameObject.SetActive(true);
                StateInfoIcon.sprite = image;
            }
        }

        public Sprite GetStateInfoImage(GameManager.State gameState)
        {
            // War takes its icon from the current match mode rather than the dictionary, so each
            // mode can show its own war icon.
            if (gameState == GameManager.State.War)
            {
                return GameManager.Instance.MatchSettings.ModeData.WarIcon;
            }

            if (StateInfoIcons.ContainsKey(gameState))
                return StateInfoIcons[gameState];

            return null;
        }

        public void HideStateImage()
        {
            StateInfoIcon.gameObject.SetActive( false );
        }

        public
        void SetStateInfoColor( Color color )
        {
            StateInfoText.color = color;
        }

        // Useful when counting back from a state change.
        public void SetTimer(int iNumSeconds)
        {
            // Visibility is updated before the duplicate check, so calling with 0 hides the clock
            // even when 0 is already the stored value.
            if (iNumSeconds == 0)
            {
                TimerText.gameObject.SetActive(false);
            }
            else
            {
                TimerText.gameObject.SetActive(true);
            }

            if (m_currentDisplayedTimer == iNumSeconds)
                return;

            m_currentDisplayedTimer = iNumSeconds;
            // Example: 75 seconds gives minutes 1 and seconds 15, shown as "1:15"; 65 gives "1:05"
            // through the zero-padded branch below.
            int minutes = iNumSeconds / 60;
            int seconds = iNumSeconds % 60;
            if ( 10 > seconds )
            {
                TimerText.text = minutes.ToString() + ":0" + seconds.ToString();

                // Red is only set in the single-digit-seconds branch, so it covers the final 0 to
                // 9 seconds; the other branch sets white again.
                if (iNumSeconds < 10 )
                {
                    TimerText.color = Color.red;
                }

                // For 1 to 9 seconds in the last minute this plays the narrator hook offset from
                // One, for example 3 seconds plays One plus 2; the duplicate check above keeps
                // each hook from repeating on later frames with the same value.
                if ( 0 < seconds && 0 == minutes )
                {
                    Narrator.Instance.Play( (NarratorAudioPlayer.Hook)( (int)NarratorAudioPlayer.Hook.One + ( seconds - 1 ) ) );
                }
            }
            else
            {
                if ( 10 == seconds && 0 == minutes )
                {
                    Narrator.Instance.Play( NarratorAudioPlayer.Hook.Ten );
                }

            // Seconds 10 to 59 need no padding, so 2:30 is built directly.
            TimerText.text = minutes.ToString() + ":" + seconds.ToString();
                TimerText.color = Color.white;
            }
            
        }

        public void ResetTimerColor()
        {
            TimerText.color = Color.white;
        }

        public void ExpandStateInfo()
        {
            // Anchoring to the full parent rectangle with zero offsets makes the text fill its
            // parent.
            StateInfoText.rectTransform.anchorMin = Vector2.zero;
            StateInfoText.rectTransform.anchorMax = Vector2.one;
            StateInfoText.rectTransform.offsetMin = Vector2.zero;
            StateInfoText.rectTransform.offsetMax = Vector2.zero;
        }

        public void SwapTowerTeamSides()
        {
            // Only Seat0Towers.Length is checked, so Seat1Towers must be at least as long; the
            // towers at each index trade local positions.
            for ( int i = 0 ; i < Seat0Towers.Length ; i++ )
            {
                var bluePlayerTowerGO = Seat0Towers[i].gameObject;
                var redPlayerTowerGO = Seat1Towers[i].gameObject;
                
                // Swap positions.
                var redPlacement = bluePlayerTowerGO.transform.localPosition;
                var bluePlacement = redPlayerTowerGO.transform.localPosition;
                Seat1Towers[i].transform.localPosition = redPlacement;
                Seat0Towers[i].transform.localPosition = bluePlacement;
            }
        }

        public void DestroyTower( int playerNumber, int towerNum )
        {
            // The range is checked against seat 0's array for both seats, and player numbers other
            // than 0 and 1 are ignored.
            if( towerNum < 0 || towerNum >= Seat0Towers.Length )
            {
                return;
            }

            if (playerNumber == 0)
            {
                Seat0Towers[towerNum].SwapToDestroyed();
            }
            else if (playerNumber == 1)
            {
                Seat1Towers[towerNum].SwapToDestroyed();
            }
        }

        // This is a minor hack to hide the tugboat UI and clock in the UI from the observers.
        public void SetTopUIVisible( bool visibility )
        {
            TopUI.SetActive( visibility );
        }

        public void SetNumberOfTowers( int numTowers )
        {
            for ( int i = 0 ; i < Seat0Towers.Length ; i++ )
            {
                // Shows the first numTowers slots on each seat and hides the rest: with five slots
                // and numTowers 3, indices 0 to 2 show.
                Seat0Towers[ i ].gameObject.SetActive( ( i < numTowers ) );
                Seat1Towers[ i ].gameObject.SetActive( ( i < numTowers ) );
            }
        }
        
        public void ResetTowersToFull()
        {
            for ( int i = 0 ; i < Seat0Towers.Length ; i++ )
            {
                Seat0Towers[ i ].SwapToFull();
            }
            
            for ( int i = 0 ; i < Seat1Towers.Length ; i++ )
            {
                Seat1Towers[ i ].SwapToFull();
            }
        }

        public void UnlinkTowers()
        {
            for ( int i = 0 ; i < Seat0Towers.Length ; i++ )
            {
                Seat0Towers[ i ].Unlink();
            }
            
            for ( int i = 0 ; i < Seat1Towers.Length ; i++ )
            {
                Seat1Towers[ i ].Unlink();
            }
        }
        
        public void ShowMessage(MatchInfoText.Message msg)
        {
            // Banners are skipped entirely while spectating or when the message has no
            // localization key registered.
            if(MatchInfoMessageKeys.ContainsKey(msg) && !m_isSpectating)
            {   //If an animation is already playing, stop it, so the next one can play consistently
                if(RoundStatusMessage.gameObject.activeSelf)
                {
                    RoundStatusMessage.gameObject.SetActive(false);
                }

                RoundStatusMessage.gameObject.SetActive(true);
                RoundStatusMessage.SetLocTerm(MatchInfoMessageKeys[msg]);
                // Resizes the image to its newly assigned localized sprite, since term images can
                // differ in size.
                RoundStatusMessage.SetNativeSize();
            }
        }

        public void ResumeGame()
        {
            // Only the Image components are disabled, so the objects stay active and ResumeGame
            // can re-enable them without restarting their animations.
            if(FactionMessageParent.activeSelf)
            {
                LeftFactionMessage.enabled = true;
                RightFactionMessage.enabled = true;
                VSMessage.enabled = true;
            }

            // IsShowingMessage is also true while spectating, so this can re-enable the round
            // banner image even when it is not active.
            if(IsShowingMessage())
            {
                RoundStatusMessage.enabled = true;
            }

            ButtonReady.enabled = true;

            // Read by ShowFactionChoicesMessage so a banner that arrives during the pause stays
            // hidden until ResumeGame.
            m_paused = false;
        }

        public void PauseGame()
        {
            if(FactionMessageParent.activeSelf)
            {
                LeftFactionMessage.enabled = false;
                RightFactionMessage.enabled = false;
                VSMessage.enabled = false;
            }

            if(IsShowingMessage())
            {
                RoundStatusMessage.enabled = false;
            }

            ButtonReady.enabled = false;

            m_paused = true;
        }

        public void ShowFactionChoicesMessage(Faction p1Faction, Faction p2Faction)
        {
            if(!m_isSpectating)
            {
                // Index 0 pairs player one's faction with the left image and index 1 player two's
                // with the right image.
                Faction[] playerFactions = { p1Faction, p2Faction };
                Image[] messages = { LeftFactionMessage, RightFactionMessage };

                FactionInfoList factionInfoList = GameplayDataManager.Instance.Data.FactionInfoList;
                for(int i = 0; i < playerFactions.Length; ++i)
                {
                    Faction faction = playerFactions[i];
                    // Each faction must have an entry in the gameplay faction list; its text-image
                    // key supplies the localized banner.
                    FactionInfoList.FactionInfo factionInfo = factionInfoList.FactionInfos[faction];
              
                    messages[i].SetLocTerm(factionInfo.FactionTextImageKey);
                }

                FactionMessageParent.SetActive(true);

                //if we're paused, this will become visible when we hit play
                if ( m_paused )
                {
                    LeftFactionMessage.enabled = false;
                    RightFactionMessage.enabled = false;
                    VSMessage.enabled = false;
                }
            }
        }

        public void HideMessage()
        {
            if(RoundStatusMessage.gameObject.activeSelf)
            {
                // Only starts the "TextOut" animation; the objects are not deactivated here.
                RoundStatusMessage.GetComponent<Animator>().SetTrigger("TextOut");
            }

            if(FactionMessageParent.activeSelf)
            {
                FactionMessageParent.GetComponent<Animator>().SetTrigger("TextOut");
            }
        }

        public void HideSpectatorHud()
        {
            _log( "HideSpectatorHud()" );

            // Clearing the flag lets ShowMessage and ShowFactionChoicesMessage display banners
            // again.
            QueueController.Hide();
            m_isSpectating = false;
        }

        public void SwapToSpectate()
        {
            _log( "SwapToSpectate called");

            QueueController.Show() ;

            // While true, round and faction banners are suppressed and IsShowingMessage reports
            // true.
            m_isSpectating = true;
        }

        public bool IsShowingMessage()
        {
            return RoundStatusMessage.gameObject.activeSelf || m_isSpectating;
        }

        public void SetTimer( float timeValue )
        {
            // The cast truncates toward zero, so 9.9 seconds shows as 9.
            SetTimer( (int)timeValue );
        }

        public void HideTimer()
        {
            TimerText.gameObject.SetActive( false );
        }

        public bool HasMessageFinishedAnimating()
        {
            return RoundStatusMessage.gameObject.activeSelf;
        }

        public bool IsShowingScore()
        {
            return false;
        }

        public void ShowTowerScore()
        {

        }

        public void RefreshTowerScore()
        {

        }

        public void ShowTimer( int timeValue )
        {
            SetTimer(timeValue);
            TimerText.gameObject.SetActive( true );
        }

        public void ShowTimerDashes()
        {
            // Does not update the stored timer value used by the int SetTimer to skip repeated
            // values.
            TimerText.text = "--- : ---";
            TimerText.gameObject.SetActive( true );
        }

        public void HideTowerScore()
        {

        }

        public void HideAll()
        {
            HideTowerScore();
            HideMessage();
            HideTimer();

            // Hides only the ready button's hand through its animator; the sword and label are
            // untouched.
            _hideReadyButton();
        }

        public Transform GetReadyButtonTransform()
        {
            RectTransform rt = new RectTransform();
            return rt;
        }

        public void LinkFlagTowerToUI( FlagTower tower, int seatNumber, int hudIndex )
        {
            // Seat numbers other than 0 and 1 are ignored; hudIndex picks the tracker slot in that
            // seat's array.
            if( seatNumber == 0 )
            {
                Seat0Towers[hudIndex].SetFlagTower( tower );
            }
            else if( seatNumber == 1 )
            {
                Seat1Towers[hudIndex].SetFlagTower( tower );
            }
        }

         public void ReadyButtonPress( bool ready )
        {
            // Compares the toggle's new value with the game's own ready flag for the local god;
            // the game call below flips that flag, so it runs only when the two disagree.
            bool preparedForWar = GameManager.Instance.IsGodPreparedForWar(Player.LocalPlayer.God);

            // bar for actually changing the value if the player hits the ready button before the war
            // (Otherwise this can feed back into itself and get confused)
            if (ready != preparedForWar)
            {
                GameManager.Instance.GodPressedReadyButton();
                SwordAnimator.SetBool("ready", ready);

                // Once ready, the button's label offers Cancel; otherwise it reads Ready again.
                if(ready)
                {
                    ReadyButtonText.SetLocTerm("MNU_Cancel");
                }
                else
                {
                    ReadyButtonText.SetLocTerm("MNU_Ready");
                }
            }
        }

        public void ToggleReadyVisibility( bool visibility )
        {
            // Spectators never get the ready button shown or hidden through this call.
            if( !Player.LocalPlayer.IsSpectating )
            {
                if( visibility )
                {
                    _showReadyButton();
                }
                else
                {
                    _hideReadyButton();
                }
            }
        }

        public void HighlightReadyButton()
        {
            // The two animator bools are always set opposite, so exactly one of Highlighted or
            // Normal is true after each call.
            m_readyButtonAnimator.SetBool("Highlighted", true);
            m_readyButtonAnimator.SetBool("Normal", false);
        }

        public void UnhighlightReadyButton()
        {
            m_readyButtonAnimator.SetBool("Highlighted", false);
            m_readyButtonAnimator.SetBool("Normal", true);
        }

        private
        void _hideReadyButton()
        {
            Animator handAnim = ButtonReady.transform.parent.GetComponent<Animator>();
            // The "Out" trigger is set only while the parent's animator is active and enabled.
            if( handAnim.isActiveAndEnabled )
            {
                handAnim.SetTrigger( "Out" );
            }
        }

        private
        void _showReadyButton()
        {
            // Nothing is shown while the unit viewer is open.
            if( UnitViewerState.InUnitViewer )
                return;

            ReadyButtonText.SetLocTerm( "MNU_Ready" );

            ButtonReady.transform.parent.gameObject.SetActive( true );

            // If the toggle was on, assigning isOn fires onValueChanged, so
            // ReadyButtonPress(false) runs and only acts if the game still counts the god as
            // ready.
            ButtonReady.isOn = false;
            ButtonReady.gameObject.SetActive( true );
        }

        private
        static void _log( string log )
        {
            // Prefixes each message with the "#HUD#" tag and a local hours:minutes:seconds stamp
            // so HUD lines can be told apart in the log.
            Debug.Log("#HUD# " + string.Format( "{0:HH:mm:ss} ", DateTime.Now ) + log );
        }

        public void SetPlayerName(string playerName, int seatNumber, bool seatAISeat)
        {
            if( seatNumber < 0 || seatNumber > 1 )
            {
                // Only seats 0 and 1 exist; any other seat throws instead of being ignored.
                throw new System.Exception( "Trying to set player name with incorrect seat number." );
            }
            
            // If no change, skip.
            if( m_currMatchNames[seatNumber] == playerName )
            {
                return;
            }

            //Filter out potential custom faction AI names
            if ( seatAISeat == true )
            {
                //Replace potential rich text tags (images)
                playerName = playerName.Replace("\n", " ");
                //Remove CK3 tags
                playerName = Regex.Replace(playerName, "<.*>", "");
            }

            // Update stored names.
            m_currMatchNames[seatNumber] = playerName;

            if( seatNumber == 0 )
            {
                if(UserInfo.Current.HideNames)
                {
                    LeftName.text = "";
                }
                else
                {
                    LeftName.text = playerName;
                }
            }
            else if( seatNumber == 1 )
            {
                if(UserInfo.Current.HideNames)
                {
                    RightName.text = "";
                }
                else
                {
                    RightName.text = playerName;
                }
            }
        }

        public
        void ToggleVisibility( bool visibility )
        {
            gameObject.SetActive( visibility );
        }

        public void SetMinimap(GameObject prefab)
        {
            // The streamer view gets the prefab first, including null, so both minimaps are
            // replaced together.
            if (StreamerView != null)
                StreamerView.SetMinimap(prefab);

            // The previous minimap copy is destroyed before anything new is made, so a null prefab
            // simply clears it.
            if (m_minimap != null)
                Destroy(m_minimap);

            if (prefab == null)
                return;

            // Parented to the HUD with its local position and scale reset, so the prefab's own
            // transform values are ignored.
            m_minimap = Instantiate(prefab, transform);
            m_minimap.transform.localPosition = Vector3.zero;
            m_minimap.transform.localScale = Vector3.one;
        }

        public void SetupMicUI(God god)
        {
			// All three indicators share the god's one voice recorder; SetMicUIEnabled then picks
			// which one is visible.
			RedMicController.SetVoiceRecorder(god.VoiceRecorder);
            BlueMicController.SetVoiceRecorder(god.VoiceRecorder);
            SpectatorMicController.SetVoiceRecorder(god.VoiceRecorder);

            SetMicUIEnabled(true);
        }

        public void SetMicUIEnabled(bool enabled )
        {
            God localGod = Player.LocalPlayer.God;

            // With an AI player, no local god, or enabled false, every indicator is hidden;
            // otherwise seat 0 shows blue, seat 1 red, and any other seat the spectator indicator.
            if(enabled && !GameManager.Instance.AIPlayerPresent && localGod)
            {
                if (localGod.SeatNumber == 0)
                    BlueMicController.gameObject.SetActive(true);
                else if (localGod.SeatNumber == 1)
                    RedMicController.gameObject.SetActive(true);
                else
                    SpectatorMicController.gameObject.SetActive(true);
            }
            else
            {
                BlueMicController.gameObject.SetActive(false);
                RedMicController.gameObject.SetActive(false);
                SpectatorMicController.gameObject.SetActive(false);
            }
        }

        public override void Update()
        {
            base.Update();

            //UI fade issue
            BootstrapMainUI ui = BootstrapMainUI.Instance;
            // While VR is in use and the headset has lost focus, color and depth are cleared to
            // black on each frame.
            if (ui.isVRMode && OVRManager.instance)
            {
                if(!OVRManager.hasVrFocus)
                    GL.Clear(true, true, Color.black);
            }
            
        }


        // ----- DATA -----
        public TMP_Text StateInfoText;
        /// <summary>
        /// Visibility is driven by SetTimer, ShowTimer, ShowTimerDashes and HideTimer.
        /// </summary>
        public TMP_Text TimerText;

        public HUDQueueController QueueController;

        [Header("Top UI Bar / Towers")]
        public GameObject TopUI;
        [FormerlySerializedAs("BlueTowers")]  public TowerTrackerUI[] Seat0Towers;
        [FormerlySerializedAs("RedTowers")]  public TowerTrackerUI[] Seat1Towers;
        public PlayerDataList PlayerDataList;
        public StreamerView StreamerView; // shows the table's minimap too

        [Header("Match Messages")]
        public Image RoundStatusMessage;
        public Dictionary<MatchInfoText.Message, string> MatchInfoMessageKeys;
        public GameObject FactionMessageParent;
        public Image LeftFactionMessage;
        public Image RightFactionMessage;
        public Image VSMessage;
        
        [Header("Ready Button")]
        public Toggle ButtonReady;
        public Animator SwordAnimator;
        public TMP_Text ReadyButtonText;

        [Header("Player Names")]
        public TMP_Text LeftName;
        public TMP_Text RightName;

        [Header("Round Icon")]
        public Image StateInfoIcon;
        public Dictionary<GameManager.State, Sprite> StateInfoIcons;

        [Header("Microphone Display")]
        public MicController BlueMicController;
        public MicController RedMicController;
        public MicController SpectatorMicController;

        private RoomListController m_roomListController;

        /// <summary>
        /// Index 0 holds seat 0's name and index 1 seat 1's; stored after AI filtering so repeated
        /// calls can be skipped.
        /// </summary>
        private string[] m_currMatchNames = new string[2]; // Represents names by seat number.

        /// <summary>
        /// Starts at 0 and lets SetTimer skip text, color and narrator updates when the same whole
        /// second is set again.
        /// </summary>
        private int m_currentDisplayedTimer;

        /// <summary>
        /// Cleared in OnDestroy so Instance searches again after the HUD is destroyed.
        /// </summary>
        private static HUDController s_instance;

        private bool m_isSpectating = false;
        private bool m_paused = false;

        private Animator m_readyButtonAnimator;

        private GameObject m_minimap;
    }

    // -------------------------- HUDQueueController -----
    public class HUDQueueController : Controller
    {
        // ===== PUBLIC TYPES =====
        public delegate void AcceptCallback();
        /// <summary>
        /// The flag tells listeners whether the rejection happened because the player is leaving
        /// the queue.
        /// </summary>
        public delegate void RejectCallback(bool leavingQueue);

        // ===== PUBLIC DATA =====
        public GameObject InQueueView;
        public GameObject OutOfQueueView;
        /// <summary>
        /// Exactly one of the three views is shown at a time, or none in the Invisible state;
        /// InQueueView may stay hidden for a while after entering InQueue.
        /// </summary>
        public GameObject AlarmView;

        public Button LeaveQueueButton;
        public Button JoinQueueButton;
        public Button[] ViewQueueButtons;

        public Button PlayButton;
        public Button PassButton;

        public TMPro.TMP_Text InvitationTimerText;
        public TMPro.TMP_Text QueueInfoText;

        /// <summary>
        /// Seconds spent in InQueue before the queue view is shown, so brief passes through the
        /// queue do not flash it.
        /// </summary>
        public float DelayBeforeQueueShown = 2.0f;

        // ===== PUBLIC EVENTS =====
        public event AcceptCallback OnAcceptInvitationClicked;
        public event RejectCallback OnRejectInvitationClicked;

        // ===== PUBLIC METHODS =====
        public void Awake()
        {
            // Every view button shares one handler, so any of them moves the player to the same
            // point of interest.
            LeaveQueueButton.GetComponent<Button>().onClick.AddListener(_spectatorLeavePress);
            JoinQueueButton.GetComponent<Button>().onClick.AddListener(_spectatorJoinPress);
            for (int i = 0; i < ViewQueueButtons.Length; i++)
                ViewQueueButtons[i].GetComponent<Button>().onClick.AddListener(_spectatorViewPress);

            PassButton.GetComponent<Button>().onClick.AddListener(_spectatorPassPress);
            PlayButton.GetComponent<Button>().onClick.AddListener(_spectatorPlayPress);

            // Entering Invisible first means a short wait before the controller settles into
            // InQueue or OutOfQueue.
            m_state = State.Invisible;
        }

        public void OnLeaveQueue()
        {
            // Only acts while an invitation is showing; the flag travels with the reject event and
            // is cleared right after.
            if(m_state == State.Alarm)
            {
                m_leavingQueue = true;
                _spectatorPassPress();
            }
        }

        public void Update()
        {
            // Each frame runs the polling step for the current state only; those steps call
            // _switchState when the game's queue data moves the local god to another state.
            switch(m_state)
            {
                case State.Alarm: _updateStateAlarm(); break;
                case State.InQueue: _updateStateInQueue(); break;
                case State.OutOfQueue: _updateStateOutOfQueue(); break;
                case State.Invisible: _updateStateInvisible(); break;
            }
        }

        public void ShowAlarm()
        {
            _log("?->Alarm");
            _switchState(State.Alarm);
            // Reset after switching so the alarm cannot close until the invitation timer has been
            // positive at least once.
            m_seenPositive = false;
        }

        protected override void _onShown()
        {
        }

        protected override void _onHidden()
        {
        }

        // ===== PRIVATE TYPES =====
        private enum State
        {
            Alarm,
            InQueue,
            OutOfQueue,
            Invisible
        }

        // ===== PRIVATE METHODS =====
        private void _switchState(State newState)
        {
            // Restarting the timer on every switch makes DelayBeforeQueueShown count from entry
            // into the new state.
            m_state = newState;
            m_stateTimer = 0.0f;

            switch(m_state)
            {
                case State.Alarm:
                {
                    _setAlarmViewVisibility(true);
                    _setInQueueViewVisibility(false);
                    _setOutOfQueueViewVisibility(false);
                }
                break;
                case State.InQueue:
                {
                    _setAlarmViewVisibility(false);
                    // InQueue starts with every view hidden; _updateStateInQueue reveals the queue
                    // view after the delay.
                    _setInQueueViewVisibility(false);
                    _setOutOfQueueViewVisibility(false);
                }
                break;
                case State.OutOfQueue:
                {
                    _setAlarmViewVisibility(false);
                    _setInQueueViewVisibility(false);
                    _setOutOfQueueViewVisibility(true);
                }
                break;
                case State.Invisible:
                {
                    _setAlarmViewVisibility(false);
                    _setInQueueViewVisibility(false);
                    _setOutOfQueueViewVisibility(false);
                }
                break;
            }
        }

        private void _updateStateAlarm()
        {
            // A negative value seen before any positive one is ignored, so a stale value left from
            // an earlier invitation cannot close the new alarm at once.
            int invitationTimeRemaining = GameManager.Instance.GetLocalInvitationTimer();
            if(invitationTimeRemaining > 0)
            {
                m_seenPositive = true;
            }

            if(GameManager.Instance.GameState == GameManager.State.ChangingArenas)
            {
                // The alarm stays in its state while arenas change; only its view is hidden until
                // the change ends.
                _setAlarmViewVisibility(false);
            }
            else
            {
                _setAlarmViewVisibility(true);
            }

            // Closes once the timer has gone negative after having counted down from a positive
            // value; until then the remaining seconds are shown.
            if(invitationTimeRemaining < 0 && m_seenPositive)
            {
                _log("Alarm->Invisible");
                _switchState(State.Invisible);
            }
            else
            {
                InvitationTimerText.text = invitationTimeRemaining.ToString();
            }
        }

        private void _updateStateInQueue()
        {
            m_stateTimer += Time.deltaTime;

            // Leaving the queue by any route, not only the leave button, is picked up here on the
            // next frame.
            if(!GameManager.Instance.IsGodInQueue(Player.LocalPlayer.God))
            {
                _log("InQueue->OutOfQueue");
                _switchState(State.OutOfQueue);
            }
            else
            {
                int queuePos = GameManager.Instance.GetPositionInQueue(Player.LocalPlayer.God);
                int queueSize = GameManager.Instance.GetNumQueuedGods();

                // A negative position hides the view at once; a valid one shows it only after the
                // delay, and in between the view keeps its last visibility.
                if(queuePos < 0)
                {
                    _setInQueueViewVisibility(false);
                }
                else if(m_stateTimer > DelayBeforeQueueShown)
                {
                    _setInQueueViewVisibility(true);
                }

                //Adjust text only when change occurs
                if(m_lastQueuePos != queuePos)
                {
                    m_lastQueuePos = queuePos;
                    QueueInfoText.SetLocParam("QUEUE_POS", queuePos);
                }
                if(m_lastQueueSize != queueSize)
                {
                    m_lastQueueSize = queueSize;
                    QueueInfoText.SetLocParam("QUEUE_SIZE", queueSize);
                }
            }
        }

        private void _updateStateOutOfQueue()
        {
            if(GameManager.Instance.IsGodInQueue(Player.LocalPlayer.God))
            {
                _log("OutOfQueue->InQueue");
                _switchState(State.InQueue);
            }
        }

        /// <summary>
        /// The wait counts down only once, because _switchState does not restore it, so later
        /// entries into Invisible move on after one frame.
        /// </summary>
        private const float MIN_TIME_IN_STATE = 1.5f;
        private float m_minTimeRemainingInState = MIN_TIME_IN_STATE;
        private void _updateStateInvisible()
        {
            if(m_minTimeRemainingInState > 0.0f)
            {
                m_minTimeRemainingInState -= Time.deltaTime;
                return;
            }

            // Leaves Invisible for whichever view matches the god's current queue membership.
            if(GameManager.Instance.IsGodInQueue(Player.LocalPlayer.God))
            {
                _log("Invisible->InQueue");
                _switchState(State.InQueue);
            }
            else
            {
                _log("Invisible->OutOfQueue");
                _switchState(State.OutOfQueue);
            }
        }

        private void _spectatorLeavePress()
        {
            _log("LEAVE QUEUE PRESSED");
            // Only asks the game to change the queue; the view follows when _updateStateInQueue
            // sees the god is no longer queued.
            GameManager.Instance.RemoveGodFromQueue(Player.LocalPlayer.God);
        }

        private void _spectatorJoinPress()
        {
            _log("JOIN QUEUE PRESSED");
            GameManager.Instance.AddGodToQueue(Player.LocalPlayer.God);
        }

        private void _spectatorViewPress()
        {
            // A scaled view is left before moving, so the move happens from normal view.
            if(ScaledViewManager.Instance != null && ScaledViewManager.Instance.Enabled)
                ScaledViewManager.Instance.ExitScaledView();

            Player.LocalPlayer.MoveToTabTargetPOI(null);
        }
        public void SetViewText(bool tabbing)
        {
            for (int i = 0; i < ViewQueueButtons.Length; i++)
            {
                // The same label is applied to every view button: a return label while tabbing,
                // otherwise a view-queue label.
                if (tabbing)
                    ViewQueueButtons[i].GetComponentInChildren<TextMeshProUGUI>().SetLocTerm("MNU_ViewReturn");
                else
                    ViewQueueButtons[i].GetComponentInChildren<TextMeshProUGUI>().SetLocTerm("MNU_ViewQueue");
            }
        }

        private void _spectatorPlayPress()
        {
            // Listeners are told first, then the controller goes to Invisible and after the wait
            // settles into whichever view matches the queue.
            if(OnAcceptInvitationClicked != null)
            {
                OnAcceptInvitationClicked.Invoke();
            }

            _log("Alarm->Invisible");
            _switchState(State.Invisible);
        }

        private void _spectatorPassPress()
        {
            if(OnRejectInvitationClicked != null)
            {
                // Passes the leaving flag set by OnLeaveQueue, false for an ordinary pass, and
                // clears it so the next pass is ordinary again.
                OnRejectInvitationClicked.Invoke(m_leavingQueue);
            }
            m_leavingQueue = false;

            _log("Alarm->InQueue");
            // After a pass the god is treated as still queued; if it is not, the InQueue step
            // moves on to OutOfQueue on the next frame.
            _switchState(State.InQueue);
        }

        private static void _log(string log)
        {
            // Uses its own "#Alarm#" tag with the same timestamp format as the HUD's log helper.
            Debug.Log("#Alarm# " + string.Format("{0:HH:mm:ss} ", System.DateTime.Now) + log);
        }

        protected override bool ShouldHideInVR()
        {
            // Reports true, so this queue display is flagged to be hidden in VR.
            return true;
        }

        private void _setAlarmViewVisibility(bool visible)
        {
            AlarmView.gameObject.SetActive(visible);
        }

        private void _setInQueueViewVisibility(bool visible)
        {
            InQueueView.gameObject.SetActive(visible);
        }

        private void _setOutOfQueueViewVisibility(bool visible)
        {
            OutOfQueueView.gameObject.SetActive(visible);
        }

        // ===== PRIVATE DATA =====
        private State m_state;
        /// <summary>
        /// Seconds spent in the current state, advanced only by the InQueue step.
        /// </summary>
        private float m_stateTimer;

        private int m_lastQueuePos = -1;
        private int m_lastQueueSize = -1;

        /// <summary>
        /// Set once the invitation timer has been positive since the last ShowAlarm; needed before
        /// the alarm may close.
        /// </summary>
        private bool m_seenPositive;
        //used for not erroneously waiting for the next emperor if you leave
        private bool m_leavingQueue;
    }

    // -------------------------- InfoController -----
    public class InfoController : Controller
    {
    }
}
