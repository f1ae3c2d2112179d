/*
 * Drives the arena lobby screen from the shared GameManager singleton. Awake picks which mode
 * panel shows from ActiveRoomState's match settings and wires the queue and leaderboard buttons.
 * Update then polls GameManager every frame and refreshes the queue list, leaderboard rows, game
 * state, timers and arena statistics. Most refresh methods cache the last value in an m_last field
 * and touch the UI only when it changes, so the -1 and INVALID starting values make the first poll
 * write the text. Public setters let other code push player names, scores and the arena name or
 * type, each guarded against redundant writes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RALRENOR.Net;
using TMPro;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameModes;
using RALRENOR.GameStates;

namespace RALRENOR.UI.Controllers
{
	/// <summary>
	/// Controller for the main menu.
	/// </summary>
	public class GameManagerViewController : Controller
	{
		public Dictionary<Faction, Sprite> FactionImages;
		public GameObject MultiplayerPanel;
		public GameObject QuickMatchPracticePanel;
		public GameObject PracticePanel;
		public GameObject TrialsPanel;
		public TrialRulesPanel TrialRulesPanel;
		public EnemyStrengthsPanel EnemyStrengthsPanel;
		public TMP_Text Player1Name;
		public TMP_Text Player1Score;
		public TMP_Text Player1Faction;
		public TMP_Text Player2Name;
		public TMP_Text Player2Score;
		public TMP_Text Player2Faction;
		public TMP_Text ArenaType;
		public TMP_Text ArenaName;
		public Button ViewLeaderboardsButton;
		public Button JoinQueueButton;
		public Button LeaveQueueButton;
		public Button PracticeButton;
		public TMP_Text JoinLeaveQueueButtonText;
		public CameraPosition CameraViewPoint;
		public CameraPosition RoomEntryCamPoint;
		public QueueEntryController[] QueueEntries;
		public LeaderBoardEntryController[] LeaderBoardEntries;
		public TMP_Text ArenaAgeText;
		public TMP_Text GameTimerText;
		public TMP_Text GameStateText;
		public TMP_Text NumMatchesPlayedText;
		public TMP_Text NumUniqueVisitorsText;
		public TMP_Text TotalBluePointsText;
		public TMP_Text TotalRedPointsText;
		public WeeklyLeaderboardController WeeklyLeaderboardControllerPrefab;

		public GameObject ArenaView;

		/// <summary>
		/// The term set here matches m_lastArenaType's starting value of Private, so a first
		/// SetArenaType(Private) finds nothing changed and leaves this label as it is.
		/// </summary>
		public override void Awake ()
		{
			base.Awake ();

			ArenaType.SetLocTerm("MNU_PrivateArena");

			// Spawned as a child of this controller and started hidden; its return action brings
			// ArenaView back through _viewArena.
			m_weeklyLeaderboardController = Instantiate(WeeklyLeaderboardControllerPrefab, transform);
			m_weeklyLeaderboardController.RegisterReturnAction(_viewArena);
			m_weeklyLeaderboardController.HideLeaderboard();

			m_lastFactions[0] = m_lastFactions[1] = Faction.Invalid;

			if(JoinQueueButton != null)
			{
				// Join and Leave share one toggle; which of the two is visible is decided by queue
				// membership, both there and in Update.
				JoinQueueButton.onClick.AddListener(_toggleGodInQueue);
			}

			if(LeaveQueueButton != null)
			{
				LeaveQueueButton.onClick.AddListener(_toggleGodInQueue);
			}

            if(ViewLeaderboardsButton != null)
            {
                ViewLeaderboardsButton.onClick.AddListener(_viewLeaderboards);
            }

            _setupForGameMode();

			// Every queue row starts hidden; _updateQueue shows rows once GameManager reports
			// queued gods.
			for(int i = 0; i < QueueEntries.Length; i++)
			{
				QueueEntries[i].Hide();
			}

			if(PracticeButton != null)
			{
				PracticeButton.interactable = false;
			}
		}

        public void SetTrialMatch(TrialInstance trialInstance, MatchData match)
        {
            TrialRulesPanel.Setup(trialInstance, match);
            EnemyStrengthsPanel.Setup(match);
        }

		public override void Update ()
		{
			base.Update();

			// Button visibility follows the GameManager queue every frame, which also re-enables
			// the button that _toggleGodInQueue disabled after a click.
			God playerGod = Player.LocalPlayer.God;
			GameManager net = GameManager.Instance;

			if(net != null)
			{
				if(playerGod != null)
				{
					if(net.IsGodInQueue(playerGod))
					{
						LeaveQueueButton.gameObject.SetActive(true);
						JoinQueueButton.gameObject.SetActive(false);
						LeaveQueueButton.interactable = true;
					}
					else
					{
						LeaveQueueButton.gameObject.SetActive(false);
						JoinQueueButton.gameObject.SetActive(true);
						JoinQueueButton.interactable = true;
					}
				}

				// All these refreshes need a GameManager; without one the screen keeps its last
				// shown values.
				_updateQueue();
				_updateLeaderBoard();
				_updateGameState();
				_updateGameTimer();
				_updateArenaAge();
				_updateMatchesPlayed();
				_updateVisitorsSeen();
				_updateTotalBlueAndRedPoints();
			}
		}

        /// <summary>
        /// Shows at most one of the multiplayer, practice and quick match panels: a Versus setting
        /// goes to quick match when it has AI and to multiplayer when it does not. Settings of any
        /// other type hide all three, and the trials panel too unless they are trials settings.
        /// </summary>
        private void _setupForGameMode()
        {
            IMatchSettings matchSettings = ActiveRoomState.Instance.MatchSettings;
            TheTrialsMatchSettings trialsMatchSettings = matchSettings as TheTrialsMatchSettings;
            var isPractice = matchSettings is PracticeMatchSettings;
            var isQuickPlay = matchSettings is VersusMatchSettings && matchSettings.HasAI;
            var isVersus = matchSettings is VersusMatchSettings && !matchSettings.HasAI;

            MultiplayerPanel.SetActive(isVersus);
            PracticePanel.SetActive(isPractice);
            QuickMatchPracticePanel.SetActive(isQuickPlay);
	        TrialsPanel.SetActive(trialsMatchSettings != null);

            if (trialsMatchSettings != null)
            {
                SetTrialMatch(trialsMatchSettings.TrialInstance, trialsMatchSettings.MatchData);
            }

            _clearPlayerPanels();
	    }

        /// <summary>
        /// Both faction labels return to the MNU_THREE_QUESTIONS term and the cache is set to
        /// Invalid to match, so _updatePlayerPanels rewrites them only once a real faction arrives.
        /// </summary>
        private void _clearPlayerPanels()
		{
			for(int i = 0; i < 2; i++)
			{
				TMP_Text factionLabel = i == 0 ? Player1Faction : Player2Faction;
				m_lastFactions[i] = Faction.Invalid;
				factionLabel.SetLocTerm("MNU_THREE_QUESTIONS");
				factionLabel.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Withholds one player's choice until both are made: with exactly one Invalid faction, the
		/// side that has chosen is skipped. Example: player 0 Demon and player 1 Invalid give
		/// numInvalids 1, so player 0's label keeps its placeholder while player 1 is checked. Once
		/// player 1 picks, numInvalids is 0 and both labels update.
		/// </summary>
		private void _updatePlayerPanels()
		{
			int numInvalids = 0;
			for(int i = 0; i < 2; i++)
			{
				if(GameManager.Instance.GetPlayerFaction(i) == Faction.Invalid)
				{
					numInvalids++;
				}
			}

			for(int i = 0; i < 2; i++)
			{
				TMP_Text factionLabel = i == 0 ? Player1Faction : Player2Faction;
				Faction fac = GameManager.Instance.GetPlayerFaction(i);

				if(numInvalids == 1 && fac != Faction.Invalid)
				{
					continue;
				}

				// A label is rewritten only when the faction differs from the cached one.
				if(m_lastFactions[i] != fac)
				{
					m_lastFactions[i] = fac;

					string factionTerm = _factionToLocalizedString(fac);
					// A faction with no term in _factionToLocalizedString hides the label rather
					// than showing a stale term.
					if(factionTerm == null)
					{
						factionLabel.gameObject.SetActive(false);
					}
					else
					{
						factionLabel.SetLocTerm(factionTerm);
						factionLabel.gameObject.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for any faction not listed, which the caller treats as hide.
		/// </summary>
		private string _factionToLocalizedString(Faction fac)
		{
			switch(fac)
			{
			case Faction.Invalid: return "MNU_THREE_QUESTIONS";
			case Faction.Demon: return "MNU_demons";
			case Faction.Human: return "MNU_humans";
			case Faction.Undead: return "MNU_undead";
			default: return null;
			}
		}

		private void _updateGameState()
		{
			if(GameStateText != null && GameTimerText != null)
			{
				// Update state
				GameManager.State gameState = GameManager.Instance.GameState;
				// Everything below runs only on a state change, so a faction change made while the
				// state stays the same is not shown until the next change.
				if(gameState != m_lastGameState)
				{
					m_lastGameState = gameState;

					if(gameState == GameManager.State.DisplayingFactionChoices ||
						gameState == GameManager.State.PrepareForWar ||
						gameState == GameManager.State.War ||
						gameState == GameManager.State.SuddenDeath ||
						gameState == GameManager.State.RoundOver)
					{
						_updatePlayerPanels();
					}

					// The timer shows only during PrepareForWar and War; every other state,
					// DisplayingFactionChoices included, either names its own text or falls to the
					// waiting text, with the timer hidden.
					if(gameState == GameManager.State.PrepareForWar)
					{
						GameStateText.SetLocTerm("MNU_PrepareForWar");
						GameTimerText.gameObject.SetActive(true);
					}
					else if(gameState == GameManager.State.War)
					{
						GameStateText.SetLocTerm("MNU_WarAndRound");
						GameTimerText.gameObject.SetActive(true);
					}
					else if(gameState == GameManager.State.SuddenDeath)
					{
						GameStateText.SetLocTerm("MNU_SuddenDeath");
						GameTimerText.gameObject.SetActive(false);
					}
					else if(gameState == GameManager.State.RoundOver)
					{
						GameStateText.SetLocTerm("MNU_RoundOver");
						GameTimerText.gameObject.SetActive(false);
					}
					else
					{
						GameStateText.SetLocTerm("MNU_WaitingForPlayers");
						GameTimerText.gameObject.SetActive(false);
					}
				}
			}
		}

		private void _updateGameTimer()
		{
			// Update time
			int newTimer = GameManager.Instance.GetPhaseTimer();
			// The timer is polled every frame, but it is formatted only when the second count
			// changes.
			if(newTimer != m_lastGameTimer)
			{
				m_lastGameTimer = newTimer;
				string timeString = _formatSecondsAsTimeString(newTimer);
				GameTimerText.text = timeString;
			}
		}

		/// <summary>
		/// Negative input yields an empty string. Hours appear only when non-zero, and the fields
		/// below them are padded to two digits. Example: 3725 gives 1 hour, (3725 - 3600) / 60 = 1
		/// minute and 5 seconds, so "1:01:05"; 125 gives "2:05".
		/// </summary>
		private string _formatSecondsAsTimeString(int time)
		{
			if(time < 0)
			{
				return "";
			}
			int hours = time / 60 / 60;
			int minutes = (time - (hours * 60 * 60)) / 60;
			int seconds = (time - (hours * 60 * 60) - (minutes * 60));

			if(hours == 0)
			{
				return String.Format("{0}:{1:D2}", minutes, seconds);
			}
			else
			{
				return String.Format("{0}:{1:D2}:{2:D2}", hours, minutes, seconds);
			}
		}

		private void _updateArenaAge()
		{
			int newArenaAge = GameManager.Instance.GetArenaAge();
			if(newArenaAge != m_lastArenaAge)
			{
				m_lastArenaAge = newArenaAge;
				string timeString = _formatSecondsAsTimeString(newArenaAge);
				ArenaAgeText.text = timeString;
			}
		}

		private void _updateMatchesPlayed()
		{
			int newNumMatchesPlayed = GameManager.Instance.GetNumMatchesPlayed();
			if(newNumMatchesPlayed != m_lastNumMatchesPlayed)
			{
				m_lastNumMatchesPlayed = newNumMatchesPlayed;
				// Only a value of exactly 1000 gets the ">" prefix; any other value, larger ones
				// included, is printed plainly.
				if(newNumMatchesPlayed == 1000)
				{
					NumMatchesPlayedText.text = ">" + newNumMatchesPlayed;
				}
				else
				{
					NumMatchesPlayedText.text = newNumMatchesPlayed.ToString();
				}
			}
		}

		private void _updateVisitorsSeen()
		{
			int newNumUniqueVisitors = GameManager.Instance.GetNumUniqueVisitors();
			if(newNumUniqueVisitors != m_lastNumUniqueVisitors)
			{
				m_lastNumUniqueVisitors = newNumUniqueVisitors;
				if(newNumUniqueVisitors == 1000)
				{
					NumUniqueVisitorsText.text = ">" + newNumUniqueVisitors;
				}
				else
				{
					NumUniqueVisitorsText.text = newNumUniqueVisitors.ToString();
				}
			}
		}

		private void _updateTotalBlueAndRedPoints()
		{
			int newTotalBluePoints = GameManager.Instance.GetTotalBluePoints();
			if(newTotalBluePoints != m_lastTotalBluePoints)
			{
				m_lastTotalBluePoints = newTotalBluePoints;
				// Same rule as the match and visitor counts, at exactly 50000.
				if(newTotalBluePoints == 50000)
				{
					TotalBluePointsText.text = ">" + newTotalBluePoints;
				}
				else
				{
					TotalBluePointsText.text = newTotalBluePoints.ToString();
				}
			}

			int newTotalRedPoints = GameManager.Instance.GetTotalRedPoints();
			if(newTotalRedPoints != m_lastTotalRedPoints)
			{
				m_lastTotalRedPoints = newTotalRedPoints;
				if(newTotalRedPoints == 50000)
				{
					TotalRedPointsText.text = ">" + newTotalRedPoints;
				}
				else
				{
					TotalRedPointsText.text = newTotalRedPoints.ToString();
				}
			}
		}

		private void _updateQueue()
		{
			GameManager net = GameManager.Instance;

			// Rows past the queued count are hidden. A queued position that returns a null god
			// leaves its row as it was.
			for(int i = 0; i < QueueEntries.Length; i++)
			{
				if(i >= net.GetNumQueuedGods())
				{
					QueueEntries[i].Hide();
					continue;
				}

				God god = net.GetGodAtQueuePosition(i);
				if(god != null)
				{
					QueueEntries[i].Show();
					QueueEntries[i].Name = god.Name;
				}
			}
		}

		private void _updateLeaderBoard()
		{
			GameManager net = GameManager.Instance;
			// With no leaderboard yet, the rows keep whatever they showed before.
			if(net.Leaderboard == null)
			{
				return;
			}

			// Capped at the number of rows. Example: 3 entries and 5 rows fill rows 0 to 2 and
			// blank rows 3 and 4 with an empty name and a score of -1; every row stays active
			// either way.
			int numActiveEntries = Math.Min(net.Leaderboard.Entries.Count, LeaderBoardEntries.Length);
			for(int i = 0; i < LeaderBoardEntries.Length; i++)
			{
				LeaderBoardEntries[i].gameObject.SetActive(true);
				if(i < numActiveEntries)
				{
					// we want a leader board entry at this position
					LeaderBoardEntries[i].Name = net.Leaderboard.Entries[i].Name;
					LeaderBoardEntries[i].Score = net.Leaderboard.Entries[i].Score;
				}
				else
				{
					// we do not want an active leader board entry here
					LeaderBoardEntries[i].Name = "";
					LeaderBoardEntries[i].Score = -1;
				}
			}
		}

		public void SetPlayerName(int playerNumber, string playerName)
		{
			// Only players 0 and 1 are valid; any other number throws.
			if(playerNumber < 0 || playerNumber > 1)
			{
				throw new Exception("Trying to set player name with incorrect player number.");
			}
			// The cache holds the real name even when HideNames blanks the label, so a change to
			// HideNames has no effect here until the name itself changes.
			if(m_currMatchNames[playerNumber] == playerName)
			{
				// Already up-to-date.
				return;
			}
			m_currMatchNames[playerNumber] = playerName;
			if(playerNumber == 0)
			{
				if(UserInfo.Current.HideNames)
				{
					Player1Name.text = "";
				}
				else
				{
					Player1Name.text = playerName;
				}
			}
			else
			{
				if(UserInfo.Current.HideNames)
				{
					Player2Name.text = "";
				}
				else
				{
					Player2Name.text = playerName;
				}
			}
		}

		public void SetPlayerScore(int playerNumber, int score)
		{
			if(playerNumber < 0 || playerNumber > 1)
			{
				throw new Exception("Trying to set player score with incorrect player number.");
			}
			// Scores start cached at -1, so the first call with any other score writes the label.
			if(m_currMatchScores[playerNumber] == score)
			{
				// Already up-to-date.
				return;
			}
			m_currMatchScores[playerNumber] = score;
			if(playerNumber == 0)
			{
				Player1Score.text = score.ToString();
			}
			else
			{
				Player2Score.text = score.ToString();
			}
		}

		public void SetArenaName(string arenaName)
		{
			// The Unity object test also skips a destroyed label.
			if(ArenaName)
			{
				ArenaName.text = arenaName;
			}
		}

		public void SetArenaType(CreateRoomController.eArenaType type)
		{
			if(ArenaType && m_lastArenaType != type)
			{
				m_lastArenaType = type;

				// Offline mode always shows the private term. The cache is keyed on type alone, so
				// a change in offline mode with the same type leaves the label as it was.
				if(type == CreateRoomController.eArenaType.Private || PhotonNetwork.offlineMode)
				{
					ArenaType.SetLocTerm("MNU_PrivateArena");
				}
				else
				{
					ArenaType.SetLocTerm("MNU_PublicArena");
				}
			}
		}

		private void _toggleGodInQueue()
		{
			God god = Player.LocalPlayer.God;
			GameManager net = GameManager.Instance;

			// Flips queue membership for the local god and swaps the buttons at once. The newly
			// shown button is left non-interactable until Update re-enables the one that matches
			// IsGodInQueue.
			if(god && net != null)
			{
				if(net.IsGodInQueue(god))
				{
					HUDController.Instance.QueueController.OnLeaveQueue();

					net.RemoveGodFromQueue(god);
					m_queueStateToWaitOn = QueueState.Out;
					LeaveQueueButton.gameObject.SetActive(false);
					JoinQueueButton.gameObject.SetActive(true);
					JoinQueueButton.interactable = false;
				}
				else
				{
					net.AddGodToQueue(god);
					m_queueStateToWaitOn = QueueState.In;
					LeaveQueueButton.gameObject.SetActive(true);
					JoinQueueButton.gameObject.SetActive(false);
					LeaveQueueButton.interactable = false;
				}
			}
		}

        private void _viewLeaderboards()
        {
            ArenaView.SetActive(false);
            m_weeklyLeaderboardController.ShowLeaderboard();
        }

        /// <summary>
        /// Registered in Awake as the leaderboard's return action; it reverses _viewLeaderboards.
        /// </summary>
        private void _viewArena()
        {
            m_weeklyLeaderboardController.HideLeaderboard();
            ArenaView.SetActive(true);
        }

		/// <summary>
		/// Indexed by player number 0 or 1 and used by SetPlayerName and SetPlayerScore to skip
		/// redundant label writes.
		/// </summary>
		string[] m_currMatchNames = new string[2];

		int[] m_currMatchScores = {-1, -1};

		QueueState m_queueStateToWaitOn = QueueState.Invalid;
		private enum QueueState
		{
			In,
			Out,
			Invalid,
		}

		/// <summary>
		/// With these -1 values the first poll writes each text, unless the source also returns -1.
		/// </summary>
		int m_lastGameTimer = -1;
		int m_lastArenaAge = -1;
		int m_lastNumMatchesPlayed = -1;
		int m_lastNumUniqueVisitors = -1;
		int m_lastTotalBluePoints = -1;
		int m_lastTotalRedPoints = -1;

		CreateRoomController.eArenaType m_lastArenaType = CreateRoomController.eArenaType.Private;

		/// <summary>
		/// Default-initialised array; Awake and _clearPlayerPanels set both slots to Invalid.
		/// </summary>
		Faction[] m_lastFactions = new Faction[2];
		/// <summary>
		/// Starting at INVALID makes the first _updateGameState call apply whatever state
		/// GameManager reports, unless that state is also INVALID.
		/// </summary>
		Net.GameManager.State m_lastGameState = Net.GameManager.State.INVALID;

		WeeklyLeaderboardController m_weeklyLeaderboardController;
	}
}
