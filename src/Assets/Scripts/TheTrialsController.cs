/*
 * Builds and runs the trials menu: a PaperScroll holding a trial description page followed by this
 * controller's page of match buttons for the current trial. Create instantiates the prefab, whose
 * Awake records it as s_instance. Then _init fills the scroll, chooses the starting page, places
 * it above seat 0's scroll and may lock the camera, and Update keeps re-placing it each frame.
 * Match buttons show win, lock and star state from the TrialInstance. A playable button pushes a
 * match-info page whose Play leads to PlayMatch, which stores the match settings and closes the
 * scroll.
 */
using JetBrains.Annotations;
using System;
using TMPro;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class TheTrialsController : Controller
	{
		/// <summary>
		/// Read by the next _init to choose the starting page and then cleared.
		/// </summary>
		public static bool HasBeenToRealm = false;

		public TheTrialsData Data;

		public FactionInfoList FactionInfo;
		public UIData UIData;

		public TrialDescriptionController TrialDescription;
		public TrialMatchInfoController MatchInfo;
		public TrialMedalPanel MedalPanel;

		public Transform MatchesParent;

		public PaperScroll PaperScrollPrefab;
		[FormerlySerializedAs("StageContainer")] public GameObject TrialContainer;
		[FormerlySerializedAs("StagePageTemplate")] public GameObject TrialTemplate;
		public GameObject MatchInfoButtonTemplate;

		public Button BackButton;

		public TextMeshProUGUI TrialName;
		public TextMeshProUGUI ChapterText;

		/// <summary>
		/// Indexed by the column count computed in _placeMatchInfo, so it needs an entry for every
		/// column count a trial can produce.
		/// </summary>
		public float[] MatchIconSpread;
		public int TopRowY = 160;
		public int BottomRowY = -160;
		public int ScrollHeight = 5;
		public float ScrollScale;

		public AudioSource AudioSource;

		public enum Event
        {
            Back,
            PlayMatch
        }

		/// <summary>
		/// Set in Awake, so it refers to the most recently awoken controller; DestroyMenu uses it
		/// to remove that controller's scroll.
		/// </summary>
		private static TheTrialsController s_instance;
		private PaperScroll m_trialsScroll;
		private TheTrialsInstance m_theTrials;

		public static void DestroyMenu()
		{
			if (s_instance)
			{
				Destroy(s_instance.m_trialsScroll.gameObject);
			}
		}

		public static TheTrialsController Create(Transform parent, TheTrialsInstance theTrials)
        {
			return Create(ControllerManager.Instance.Controllers.TheTrialsController, parent, theTrials);
        }

		public static TheTrialsController Create(TheTrialsController prefab, Transform parent, TheTrialsInstance theTrials)
		{
			TheTrialsController controller = Instantiate(prefab);
			// A null trials instance is replaced by one built from the new controller's Data so
			// the menu can still open; _init itself rejects null.
			if(theTrials == null)
            {
				theTrials = new TheTrialsInstance(controller.Data);
				Debug.LogWarning("created TheTrials for testing purposes");
            }
			controller._init(parent, theTrials);
			return controller;
		}

		private PaperScroll _init(Transform parent, [NotNull]TheTrialsInstance theTrials)
		{
			if(theTrials == null)
            {
				throw new ArgumentNullException("theTrials");
            }
			m_theTrials = theTrials;
			BackButton.onClick.AddListener(OnBackPressed);

			// Replaces the scroll found in Awake with a new one that this controller fills.
			m_trialsScroll = Instantiate(PaperScrollPrefab);
			var trialInstance = m_theTrials.CurrentTrial;

			var trialDescription = Instantiate(TrialDescription);
			trialDescription.Init(trialInstance);
			trialDescription.AddEventHandler(TrialDescriptionController.Event.Back, c =>
			{
				m_trialsScroll.Close(Player.LocalPlayer.GoToRealm);
			});
			trialDescription.AddEventHandler(TrialDescriptionController.Event.Next, c =>
			{
				trialInstance.Seen = true;
				m_trialsScroll.ScrollSnap.NextScreen();
			});

			// Back on this page scrolls back to the description page rather than closing the menu.
			AddEventHandler(TheTrialsController.Event.Back, c =>
			{
				m_trialsScroll.ScrollSnap.PreviousScreen();
			});

			MedalPanel.Init(trialInstance, trialInstance.StarsEarned);
			m_trialsScroll.PushPage(trialDescription);
			// Push order sets the screens: the description is screen 0 and this controller is
			// screen 1, which is what startingScreen chooses between.
			m_trialsScroll.PushPage(this);

			m_trialsScroll.name = "TheTrialsPaperScroll";

			m_trialsScroll.transform.SetParent(parent);
			m_trialsScroll.Open();
			// A true flag opens on the description, otherwise the menu opens on the match list;
			// clearing the flag makes it apply to one opening only.
			int startingScreen = HasBeenToRealm ? 0 : 1;
			HasBeenToRealm = false;
			m_trialsScroll.ScrollSnap.StartingScreen = startingScreen;


			_positionScroll(m_trialsScroll);
			DoMoveCamera();

			_setupPages(trialInstance);
			return m_trialsScroll;
		}

		private void _setupPages(TrialInstance trial)
        {
			// Clears earlier pages so calling this again, as DebugWin does, rebuilds instead of
			// duplicating.
			MatchesParent.DestroyChildren();

			var trialData = trial.TrialData;
			TrialName.SetLocTerm(trialData.Title);
			ChapterText.SetLocTerm("MNU_ChapterX", "X", trialData.Chapter);

			// Templates are switched on only while cloning so the clones start active, then
			// switched off again so the templates themselves stay hidden.
			TrialTemplate.SetActive(true);
			MatchInfoButtonTemplate.SetActive(true);

			var obj = Instantiate(TrialTemplate, MatchesParent);
			obj.name = trialData.DevTitle;
			var trialContainer = obj.transform.GetChild(0);
			_createButtonsForTrial(trial, trialData, trialContainer);

			TrialTemplate.SetActive(false);
			MatchInfoButtonTemplate.SetActive(false);
		}

		private void _createButtonsForTrial(TrialInstance trialInstance, TrialData trialData, Transform parent)
        {
			for (int j = 0; j < trialData.Matches.Count; ++j)
			{
				var matchData = trialData.Matches[j];
				var btn = Instantiate(MatchInfoButtonTemplate, parent);

				GameModes.Trials.MatchResult matchInstance = trialInstance.GetMatchInstance(matchData);
				int matchNumber = j + 1;

				btn.name = matchData.Name;
				btn.SetActive(true);
				var m_btn = btn.GetComponent<TheTrialsMatchInfoButton>();
				m_btn.Index = j;
				m_btn.MatchNum.text = matchNumber.ToString();

				// A match counts as won only if a result exists at its index and is a win. It is
				// playable when won, or when it is the next match and the player's level reaches
				// UnlockLevel; UnlockLevel 5 at player level 4 locks it.
				var won = j < trialInstance.MatchResults.Count && trialInstance.MatchResults[j].IsWin;
				var currentMatch = j == trialInstance.NextMatchIndex;
				var locked = matchData.UnlockLevel > PlayerProfile.CurrentPlayer.Level;
				var playable = won || (currentMatch && !locked);

				// Score and Info visibility use the values from before the UnlockAll override
				// below.
				m_btn.Score.gameObject.SetActive(won);
				m_btn.Info.gameObject.SetActive(currentMatch && playable);

				Button button = m_btn.GetComponentInChildren<Button>();

				// UnlockAll makes every match clickable regardless of progress or level.
				if (UserInfo.Current.UnlockAll)
                {
					locked = false;
					playable = true;
                }

				// Locked matches get a level overlay, matches neither won nor next are disabled,
				// and the rest open a match-info page pushed onto the scroll whose Back pops it
				// again.
				if (locked)
				{
					var lockButton = button.LockButton(UIData.LockButtonOverlay, "MNU_Lvl", "X", matchData.UnlockLevel.ToString());
					lockButton.transform.localScale = Vector3.one * 0.8f;
				}
				else if (!playable)
				{
					button.DisableSelectable();
				}
				else
				{
					button.onClick.AddListener(delegate
					{
						var action = Instantiate(MatchInfo);
						action.Init(matchInstance, matchData, matchNumber);
						action.AddEventHandler(TrialMatchInfoController.Event.Play, c =>
						{
							PlayMatch(matchData);
						});
						action.AddEventHandler(TrialMatchInfoController.Event.Back, c =>
						{
							m_trialsScroll.PopPage();
						});
						m_trialsScroll.PushPage(action);
					});
				}

				for (int i = 0; i < m_btn.Stars.Length; ++i)
				{
					var star = m_btn.Stars[i];
					star.gameObject.SetActive(won);

					if (won)
					{
						int stars = trialInstance.MatchResults[j].Stars;
						// Stars fill from the first: with 2 stars earned, stars 0 and 1 turn red
						// and the rest keep their colour.
						if (i + 1 <= stars)
						{
							star.transform.GetChild(0).GetComponent<Graphic>().color = Color.red;
						}
					}
				}

				if (won)
				{
					GameModes.Trials.MatchResult matchResult = trialInstance.MatchResults[j];

					// Timed modes show the stored time as minutes and seconds; other modes show
					// both scores, e.g. "3 - 1".
					if (trialInstance.GameMode == GameMode.OrderlyDestruction || trialInstance.GameMode == GameMode.KillTheKing)
						m_btn.Score.text = TimeUtil.GetMinutesSecondsString(matchResult.T);
					else
						m_btn.Score.text = matchResult.UserScore + " - " + matchResult.OppScore;
				}

				_placeMatchInfo(m_btn);

				// The match's Map indexes FactionInfos to pick the button's map artwork.
				var mapData = FactionInfo.FactionInfos[matchData.Map];
				if (m_btn.Background)
				{
					m_btn.Background.sprite = mapData.MapIcon;
				}
				if (m_btn.BackgroundFill)
				{
					m_btn.BackgroundFill.sprite = mapData.MapIconFill;
				}
			}
			GetComponent<UIColorFixer>().FixColors();
		}

		/// <summary>
		/// Lays matches out in two rows: columns = (count + 1) / 2, the first columns-many on
		/// TopRowY and the rest on BottomRowY, with i % columns mapped onto
		/// -MatchIconSpread[columns]..+MatchIconSpread[columns]. With 5 matches there are 3
		/// columns, and index 3 starts the bottom row at i % 3 = 0, the -maxDiff end. With one
		/// column every button sits at x = 0.
		/// </summary>
		private void _placeMatchInfo(TheTrialsMatchInfoButton matchInfo)
		{
			var i = matchInfo.Index;
			var rows = (m_theTrials.CurrentTrial.TrialData.Matches.Count + 1) / 2;
			var maxDiff = MatchIconSpread[rows];
			var x = rows > 1 ? MathUtil.MapToRange(i % rows, 0, rows - 1, -maxDiff, maxDiff) : 0;
			var y = i >= rows ? BottomRowY : TopRowY;
			matchInfo.transform.localPosition = new Vector3(x, y, 0);
		}

		public void PlayMatch(MatchData matchData)
		{
			// Unlocks the camera and notifies listeners before closing; the scroll is destroyed
			// once its close finishes.
			m_trialsScroll.UnlockCameraIfNonVR();
			_triggerHandlerIfPresent((int) Event.PlayMatch);
			m_trialsScroll.Close(() =>Destroy(m_trialsScroll.gameObject));
			
			TheTrialsInstance.Log("setting current match to: " + matchData.Name);
			//store in room settings
			var matchsettings = new TheTrialsMatchSettings(matchData);
			// Settings go into the active room state and are saved before the game manager view is
			// told which trial and match to run.
			ActiveRoomState.Instance.MatchSettings = matchsettings;
			PlayerProfile.CurrentPlayer.SaveAllSettings();
			var mvc = FindObjectOfType<GameManagerViewController>();
			mvc.SetTrialMatch(m_theTrials.CurrentTrial, matchData);

			// An arena load is requested only when the match's map differs from the room's current
			// map.
			if(matchsettings.MatchData.Map != ActiveRoomState.Instance.Room.Map)
            {
				matchsettings.DoArenaLoad = true;
			}
		}

		/// <summary>
		/// Counts one play per mode under its own telemetry key; modes not listed record nothing.
		/// </summary>
		public static void UpdateTelemetryData(TheTrialsMatchSettings matchsettings)
        {
			switch (matchsettings.ModeData.GameMode)
			{
				case GameMode.War:
					Telemetry.Instance.IncrementNumericParam("sp_war_mode_plays", 1);
					break;
				case GameMode.FirstToFall:
					Telemetry.Instance.IncrementNumericParam("sp_ftf_mode_plays", 1);
					break;
				case GameMode.KillTheKing:
					Telemetry.Instance.IncrementNumericParam("sp_ktk_mode_plays", 1);
					break;
				case GameMode.OrderlyDestruction:
					Telemetry.Instance.IncrementNumericParam("sp_od_mode_plays", 1);
					break;
			}
		}

		public override void OnBackPressed()
		{
			_triggerHandlerIfPresent((int)Event.Back);
		}

		[Sirenix.OdinInspector.Button]
		void DebugWin()
        {
			m_theTrials.DebugWin();
			_setupPages(m_theTrials.CurrentTrial);
        }

		/// <summary>
		/// Copies seat 0's scroll position and rotation, raises it by ScrollHeight units and
		/// applies ScrollScale uniformly.
		/// </summary>
		private void _positionScroll(PaperScroll endOfMatchScroll)
		{
			var transform = GameManager.Instance.GetSeat(0).Scroll.transform;
			endOfMatchScroll.transform.position = transform.position;
			endOfMatchScroll.transform.rotation = transform.rotation;
            endOfMatchScroll.transform.position += Vector3.up * ScrollHeight;
			endOfMatchScroll.transform.localScale = Vector3.one * ScrollScale;
		}
		public override void Awake()
        {
			base.Awake();
			s_instance = this;
			// Takes any PaperScroll already above this object; _init later replaces it.
			m_trialsScroll = GetComponentInParent<PaperScroll>();
        }

		public override void Update()
		{
			base.Update();
			// Re-placed every frame so the menu follows seat 0's scroll while the menu scroll
			// exists.
			if (m_trialsScroll)
			{
				_positionScroll(m_trialsScroll);
			}
		}

        public override bool IsModal()
        {
			return true;
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
			_addEventHandler((int)evt, handler);
        }

		[Sirenix.OdinInspector.Button]
		private void DoMoveCamera()
        {
			// Locks the camera only outside VR and only when no lock is already held.
			if (!BootstrapMainUI.Instance.isVRMode && Player.LocalPlayer.CameraLock == null)
			{
				m_trialsScroll.LockCameraIfNonVR(14f, true);
			}
		}
	}
}
