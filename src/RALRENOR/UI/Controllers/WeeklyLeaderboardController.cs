/*
 * Drives a weekly leaderboard panel for the "xp" statistic through the PlayFab client API. A
 * refresh, run from Awake, from ShowLeaderboard and every RefreshTime seconds in Update, fetches
 * the top NumEntries rows. It then chains a fetch of last week's champion and of the player's own
 * page. Which request builds that page depends on the this/last-week, friends-only and top-10
 * toggles plus saved page indices. Each request sets the shared busy flag, which disables the
 * buttons through UIUtil and shows a spinner until the reply or a non-retried error clears it;
 * Update also redraws the countdown to the next reset once a second.
 */
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class WeeklyLeaderboardController : Controller
	{
		/// <summary>
		/// Page size for every request, and the row count that counts as a full page, which keeps
		/// the Down button enabled.
		/// </summary>
		public int NumEntries = 10;
		/// <summary>
		/// Seconds between automatic refreshes in Update.
		/// </summary>
		public float RefreshTime = 5f;
		public const string WEEKLY_LB_STAT = "xp";
		public GameObject LeaderboardViewObject;
		public TextMeshProUGUI TimeLeftText;
		public TextMeshProUGUI ChampionText;
		public TextMeshProUGUI ChampionScore;
		public Button ReturnButton;
		public Button ThisWeekButton;
		public Image ThisWeekTick;
		public Button LastWeekButton;
		public Image LastWeekTick;
		public Button Top10Button;
		public Image Top10Tick;
		public Button FriendsButton;
		public Image FriendTick;

		public Button UpButton;
		public Button DownButton;

		public GameObject BusySpinner;

		public UIColorPalette UIColorPalette;

		private string m_lastTimeLeftTextKey;

		/// <summary>
		/// Row views filled in order from results; each list must hold at least NumEntries rows,
		/// because results are indexed straight into it.
		/// </summary>
		public List<LeaderBoardEntryController> CurrentLeaderboardEntries;
		public List<LeaderBoardEntryController> MyLeaderboardEntries;

		private System.Action m_ReturnAction;

		/// <summary>
		/// Reset time from the last top-board result; null shows a blank countdown.
		/// </summary>
		private DateTime? m_nextReset;
		/// <summary>
		/// Zero-based position of the first row on the player's page; -1 means none chosen, so the
		/// next fetch centres on the player.
		/// </summary>
		private int m_currentIndex = -1;

		/// <summary>
		/// Version of the current weekly board from the last result; it is 0 until one arrives, and
		/// requests then omit Version. Last week is this value minus one.
		/// </summary>
		private int m_currentVersion;
		private int m_InitialVersion;

		private float m_timeLeftTimer;
		private float m_refreshTimer;
		private List<PlayerLeaderboardEntry> m_currentLeaderboard;
		private List<PlayerLeaderboardEntry> m_myLeaderboard;
		private PlayerLeaderboardEntry m_champion;

		private bool m_LastWeek;
		private bool m_top10;
		private bool m_friendsOnly;
		/// <summary>
		/// Pages saved when entering top-10 or friends mode so that leaving the mode returns there;
		/// -1 means nothing is saved, and _getMyLeaderboard clears each one after its single
		/// restore.
		/// </summary>
		private int m_indexMainBackupBeforeTop10 = -1;
		private int m_indexFriendBackupBeforeTop10 = -1;
		private int m_indexMainBackupBeforeFriend = -1;

		private bool m_AsyncOperationInProcess;

		private const float COUNTDOWN_TIME = 1f;

		/// <summary>
		/// Set in OnDestroy so PlayFab callbacks that arrive late leave the destroyed UI alone.
		/// </summary>
		private bool m_ignoreAllPlayfabCallbacks;

		/// <summary>
		/// Scratch buffers shared by all instances and reused on every countdown tick instead of
		/// building a new string each second.
		/// </summary>
		private static int[] s_numbers = new int[4];
		private static char[] s_timeLeftBuffer;

		/// <summary>
		/// Last champion found by any instance, readable from elsewhere; it keeps its old value
		/// when a fetch finds none.
		/// </summary>
		public static PlayerLeaderboardEntry Champion = null;

		/// <summary>
		/// Blanks the countdown term as well as hiding the view.
		/// </summary>
		public void HideLeaderboard()
		{
			TimeLeftText.SetLocTerm("MNU_Blank");
			LeaderboardViewObject.SetActive(false);
		}

		/// <summary>
		/// Refreshes at once instead of waiting for the next timer tick.
		/// </summary>
		public void ShowLeaderboard()
		{
			TimeLeftText.SetLocTerm("MNU_Blank");
			LeaderboardViewObject.SetActive(true);
			_refreshLeaderboards();
		}

		/// <summary>
		/// Holds a single action; a later call replaces it.
		/// </summary>
		public void RegisterReturnAction(System.Action action)
		{
			m_ReturnAction = action;
			if (ReturnButton)
			{
				ReturnButton.gameObject.SetActive(true);
			}
		}

		public void HideReturnButton()
		{
			if(ReturnButton)
			{
				ReturnButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Hooks up only the buttons that are assigned, then starts the first fetch so data is
		/// loading before the first Update.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			m_ignoreAllPlayfabCallbacks = false;

			if (ReturnButton)
			{
				ReturnButton.onClick.AddListener(_onReturnClicked);
			}

			if (FriendsButton)
			{
				FriendsButton.onClick.AddListener(_onFriendsClicked);
			}

			if (ThisWeekButton)
			{
				ThisWeekButton.onClick.AddListener(_onThisWeekClicked);
			}

			if (LastWeekButton)
			{
				LastWeekButton.onClick.AddListener(_onLastWeekClicked);
			}

			if (UpButton)
			{
				UpButton.onClick.AddListener(_onUpClicked);
			}

			if (DownButton)
			{
				DownButton.onClick.AddListener(_onDownClicked);
			}

			if (Top10Button)
			{
				Top10Button.onClick.AddListener(_onTop10Clicked);
			}

			TimeLeftText.SetLocTerm("");
			_refreshLeaderboards();
		}

		/// <summary>
		/// Two independent timers: the countdown redraws once a second, and a full refresh runs
		/// once RefreshTime seconds have passed (5 by default). Each timer resets to zero rather
		/// than subtracting, so leftover time is dropped.
		/// </summary>
		public override void Update()
		{
			float dt = Time.deltaTime;
			m_timeLeftTimer += dt;
			m_refreshTimer += dt;

			if (m_timeLeftTimer > COUNTDOWN_TIME)
			{
				m_timeLeftTimer = 0f;
				_updateTimeLeft();
			}

			if (m_refreshTimer > RefreshTime)
			{
				m_refreshTimer = 0f;
				_refreshLeaderboards();
			}
		}

		public override void OnDestroy()
		{
			m_ignoreAllPlayfabCallbacks = true;
		}

		private void _refreshLeaderboards()
		{
			_getCurrentLeaderboard(0, WEEKLY_LB_STAT, (result) => _onGotCurrentLeaderboard(result));
		}

		/// <summary>
		/// Ignored while a request runs, like every toggle here. Pages up by NumEntries and clamps
		/// at the top: with NumEntries 10, index 25 gives 15 and index 5 gives 0.
		/// </summary>
		private void _onUpClicked()
		{
			if (AsyncOperationInProcess)
			{
				return;
			}

			int index = m_currentIndex - NumEntries;
			if (index < 0)
				index = 0;

			_getMyLeaderboardByIndex(WEEKLY_LB_STAT, index);
		}

		/// <summary>
		/// No upper clamp here; _checkScrollButtons disables Down once a page comes back short.
		/// </summary>
		private void _onDownClicked()
		{
			if (AsyncOperationInProcess)
			{
				return;
			}

			int index = m_currentIndex + NumEntries;

			_getMyLeaderboardByIndex(WEEKLY_LB_STAT, index);
		}

		/// <summary>
		/// Switching week drops the current page and the top-10 backups so the new week opens
		/// around the player; the page saved before friends mode is left as is.
		/// </summary>
		private void _onThisWeekClicked()
		{
			if (AsyncOperationInProcess)
			{
				return;
			}

			m_LastWeek = false;
			ThisWeekTick.gameObject.SetActive(true);
			LastWeekTick.gameObject.SetActive(false);
			_checkIndices();
			_getMyLeaderboard(WEEKLY_LB_STAT);
		}

		private void _onLastWeekClicked()
		{
			if(AsyncOperationInProcess)
			{
				return;
			}

			m_LastWeek = true;
			ThisWeekTick.gameObject.SetActive(false);
			LastWeekTick.gameObject.SetActive(true);
			_checkIndices();
			_getMyLeaderboard(WEEKLY_LB_STAT);
		}

		private void _checkIndices()
		{
			m_currentIndex = -1;
			m_indexFriendBackupBeforeTop10 = -1;
			m_indexMainBackupBeforeTop10 = -1;
		}

		/// <summary>
		/// Entering friends mode outside top-10 saves the main page so that leaving friends can
		/// restore it; the index is then cleared so the friends view opens around the player.
		/// </summary>
		private void _onFriendsClicked()
		{
			if (AsyncOperationInProcess)
			{
				return;
			}

			m_friendsOnly = !m_friendsOnly;
			FriendTick.gameObject.SetActive(m_friendsOnly);
			if (m_friendsOnly && !m_top10)
			{
				m_indexMainBackupBeforeFriend = m_currentIndex;
			}
			m_currentIndex = -1;
			_getMyLeaderboard(WEEKLY_LB_STAT);
		}

		/// <summary>
		/// Turning top-10 on saves the page of whichever view is active. Turning it off lets
		/// _getMyLeaderboard's backup branch bring back that saved page instead of the top page
		/// just shown.
		/// </summary>
		private void _onTop10Clicked()
		{
			if (AsyncOperationInProcess)
			{
				return;
			}

			m_top10 = !m_top10;
			Top10Tick.gameObject.SetActive(m_top10);

			if (m_top10)
			{
				if(m_friendsOnly)
				{
					m_indexFriendBackupBeforeTop10 = m_currentIndex;
				}
				else
				{
					m_indexMainBackupBeforeTop10 = m_currentIndex;
				}
			}

			_getMyLeaderboard(WEEKLY_LB_STAT);
		}

		[Button]
		public void TestGetLeaderboard()
		{
			_getCurrentLeaderboard(0, WEEKLY_LB_STAT, (result) => _onGotCurrentLeaderboard(result));
		}

		/// <summary>
		/// Fetches one page of the current week's board. When PlayFab is ignored or the player
		/// isn't authenticated it does nothing, not even setting the busy flag. On error, if
		/// CanRetryOnError returns true the flag stays set and the passed callback may re-issue the
		/// same request; otherwise the flag is cleared.
		/// </summary>
		private void _getCurrentLeaderboard(int startIndex, string statName, Action<GetLeaderboardResult> onSuccess = null)
		{
			if(UserInfo.Current.IgnorePlayfab || !PlayfabAuthenticator.IsAuthenticated)
			{
				return;
			}

			AsyncOperationInProcess = true;
			var requestLeaderboard = new GetLeaderboardRequest
			{
				MaxResultsCount = NumEntries,
				StartPosition = startIndex,
				StatisticName = statName
			};


			PlayFabClientAPI.GetLeaderboard(requestLeaderboard, result =>
			{
				if(onSuccess != null)
				{
					onSuccess(result);
				}
				AsyncOperationInProcess = false;
			}, error =>
			{
				if(!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getCurrentLeaderboard(startIndex, statName, onSuccess);
				}))
				{
					AsyncOperationInProcess = false;
				}
			});
		}

		/// <summary>
		/// Redraws the top rows, then stores the reset time and version. Only after that does it
		/// chain the champion and player-page fetches, since both build their Version from
		/// m_currentVersion.
		/// </summary>
		private void _onGotCurrentLeaderboard(GetLeaderboardResult leaderboardResult)
		{
			if(m_ignoreAllPlayfabCallbacks)
			{
				return;
			}

			_clearMainLeaderboard();
			m_currentLeaderboard = leaderboardResult.Leaderboard;
			for(int i = 0; i < m_currentLeaderboard.Count; i++)
			{
				_setData(CurrentLeaderboardEntries[i], m_currentLeaderboard[i]);
			}

			m_nextReset = leaderboardResult.NextReset;
			m_currentVersion = leaderboardResult.Version;

			_getChampion(WEEKLY_LB_STAT);
			_getMyLeaderboard(WEEKLY_LB_STAT);
		}

		private void _updateTimeLeft()
		{
			if(m_nextReset != null)
			{
				// The remaining time is split into fields; a reset already past gives negative
				// fields and shows the roll-over term instead. Example: 1 day, 2 h, 3 min and 4 s
				// left yields "Ends In 01:02:03:04".
				DateTime end = m_nextReset.Value.ToUniversalTime();
				DateTime start = DateTime.UtcNow;
				TimeSpan diff = end.Subtract(start);
				int days = diff.Days;
				int hours = diff.Hours;
				int minutes = diff.Minutes;
				int seconds = diff.Seconds;

				if(days < 0 || hours < 0 || minutes < 0 || seconds < 0)
				{
					_setTimeLeftTextKey("MNU_RollOver");
					return;
				}
				else
				{
					_setTimeLeftTextKey("MNU_EndsIn");
				}

				s_numbers[0] = days;
				s_numbers[1] = hours;
				s_numbers[2] = minutes;
				s_numbers[3] = seconds;

				string numberFormat = "00:00:00:00";
				string replaceWord = "{[TIMELEFT]}";
				string srcString = "Ends In {[TIMELEFT]}";

				// Buffer length is template length plus digits minus placeholder: 20 + 11 - 12 =
				// 19 characters, allocated once and then reused.
				if (s_timeLeftBuffer == null || s_timeLeftBuffer.Length != (srcString.Length + numberFormat.Length - replaceWord.Length))
				{
					s_timeLeftBuffer = new char[srcString.Length + numberFormat.Length - replaceWord.Length];
				}


				// Copies the text before the placeholder, then each number as two digits with
				// colons between them, then any text after the placeholder (none for this
				// template).
				int wordIndex = srcString.IndexOf(replaceWord, System.StringComparison.InvariantCulture);
				int nextCharIndex = wordIndex + replaceWord.Length;

				int k = 0;
				for (int i = 0; i < wordIndex; ++i)
				{
					s_timeLeftBuffer[k++] = srcString[i];
				}

				for (int i = 0; i < s_numbers.Length; ++i)
				{
					var num = s_numbers[i];
					// Digit characters come from offsetting '0', so 7 becomes '0' and '7'. Hours,
					// minutes and seconds stay below 24 or 60, so they fit in two digits.
					var highChar = (char)((num / 10) + '0');
					var lowChar = (char)((num % 10) + '0');
					s_timeLeftBuffer[k++] = highChar;
					s_timeLeftBuffer[k++] = lowChar;
					if(i != s_numbers.Length - 1)
					{
						s_timeLeftBuffer[k++] = ':';
					}	
				}

				for (int i = 0; i < srcString.Length - nextCharIndex; ++i)
				{
					s_timeLeftBuffer[k++] = srcString[nextCharIndex + i];
				}

				TimeLeftText.SetCharArray(s_timeLeftBuffer);
			}
			else
			{
				_setTimeLeftTextKey("MNU_Blank");
			}
		}

		/// <summary>
		/// Skips the localisation call when the key is unchanged since the last call, because this
		/// runs every second.
		/// </summary>
		private void _setTimeLeftTextKey(string key)
		{
			if (key != m_lastTimeLeftTextKey)
			{
				TimeLeftText.SetLocTerm(key);
				m_lastTimeLeftTextKey = key;
			}
		}

		private void _clearMainLeaderboard()
		{
			foreach(var entry in CurrentLeaderboardEntries)
			{
				entry.ResetData();
				entry.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Picks the player's page by priority. In friends mode: the top-10 start, then the friends
		/// page saved before top-10, then the current page, else around the player. In the main
		/// view: the top-10 start, then the page saved before friends, then the one saved before
		/// top-10, then the current page, else around the player. Restored backups go back to -1 so
		/// each applies once.
		/// </summary>
		private void _getMyLeaderboard(string statName)
		{
			if (UserInfo.Current.IgnorePlayfab || !PlayfabAuthenticator.IsAuthenticated)
			{
				return;
			}

			if (m_friendsOnly)
			{
				if(m_top10)
				{
					_getFriendsByIndex(statName, 0);
				}
				else if(m_indexFriendBackupBeforeTop10 > -1)
				{
					_getFriendsByIndex(statName, m_indexFriendBackupBeforeTop10);
					m_indexFriendBackupBeforeTop10 = -1;
				}
				else if(m_currentIndex > -1)
				{
					_getFriendsByIndex(statName, m_currentIndex);
				}
				else
				{
					_getFriendsAroundMe(statName);
				}
			}
			else
			{
				if(m_top10)
				{
					_getByIndex(statName, 0);
				}
				else if(m_indexMainBackupBeforeFriend > -1)
				{
					_getByIndex(statName, m_indexMainBackupBeforeFriend);
					m_indexMainBackupBeforeFriend = -1;
				}
				else if(m_indexMainBackupBeforeTop10 > -1)
				{
					_getByIndex(statName, m_indexMainBackupBeforeTop10);
					m_indexMainBackupBeforeTop10 = -1;
				}
				else if(m_currentIndex > -1)
				{
					_getByIndex(statName, m_currentIndex);
				}
				else
				{
					_getAroundMe(statName);
				}
			}
		}

		/// <summary>
		/// Used by Up and Down; pages within whichever view is active.
		/// </summary>
		private void _getMyLeaderboardByIndex(string statName, int startIndex)
		{
			if(m_friendsOnly)
			{
				_getFriendsByIndex(statName, startIndex);
			}
			else
			{
				_getByIndex(statName, startIndex);
			}
		}

		/// <summary>
		/// With a known version, asks for last week's board (version - 1) or this week's; with a
		/// version of 0 or less it omits Version, so m_LastWeek has no effect. A missing version
		/// clears the busy flag and leaves the rows as they were.
		/// </summary>
		private void _getAroundMe(string statName)
		{
			int version = m_currentVersion;

			AsyncOperationInProcess = true;
			GetLeaderboardAroundPlayerRequest myRequest;

			if(m_currentVersion <= 0)
			{
				myRequest = new GetLeaderboardAroundPlayerRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName
				};
			}
			else
			{
				version = m_LastWeek ? m_currentVersion - 1 : m_currentVersion;
				myRequest = new GetLeaderboardAroundPlayerRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					Version = version
				};
			}

			PlayFabClientAPI.GetLeaderboardAroundPlayer(myRequest, result =>
			{
				_onGotMyLeaderboardAroundMe(result);
				AsyncOperationInProcess = false;
			}, error =>
			{
				if (error.Error == PlayFabErrorCode.LeaderboardVersionNotAvailable)
				{
					AsyncOperationInProcess = false;
					return;
				}

				if(!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getAroundMe(WEEKLY_LB_STAT);
				}))
				{
					AsyncOperationInProcess = false;
				}
			});
		}

		/// <summary>
		/// Clears every row first so a short page leaves no stale rows. It then records the first
		/// row's zero-based Position as the page start used by Up, Down and the restore paths.
		/// </summary>
		private void _onGotMyLeaderboardAroundMe(GetLeaderboardAroundPlayerResult leaderboardResult)
		{
			if(m_ignoreAllPlayfabCallbacks)
			{
				return;
			}

			_clearMyLeaderboard();
			m_myLeaderboard = leaderboardResult.Leaderboard;
			for (int i = 0; i < m_myLeaderboard.Count; i++)
			{
				if (i == 0)
				{
					m_currentIndex = m_myLeaderboard[i].Position;
				}
				_setData(MyLeaderboardEntries[i], m_myLeaderboard[i]);
			}

			
			_checkScrollButtons();
		}

		/// <summary>
		/// Friends version of _getAroundMe, with the same version rule and error handling.
		/// </summary>
		private void _getFriendsAroundMe(string statName)
		{
			int version = m_currentVersion;

			AsyncOperationInProcess = true;
			GetFriendLeaderboardAroundPlayerRequest myRequest;
			if(m_currentVersion <= 0)
			{
				myRequest = new GetFriendLeaderboardAroundPlayerRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName
				};
			}
			else
			{
				version = m_LastWeek ? m_currentVersion - 1 : m_currentVersion;
				myRequest = new GetFriendLeaderboardAroundPlayerRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					Version = version
				};
			}

			PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(myRequest, result =>
			{
				_onGotMyFriendLeaderboardAroundMe(result);
				AsyncOperationInProcess = false;
			}, error =>
			{
				if (error.Error == PlayFabErrorCode.LeaderboardVersionNotAvailable)
				{
					AsyncOperationInProcess = false;
					return;
				}
				if (!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getFriendsAroundMe(WEEKLY_LB_STAT);
				}))
				{
					AsyncOperationInProcess = false;
				}

			});
		}

		private void _onGotMyFriendLeaderboardAroundMe(GetFriendLeaderboardAroundPlayerResult leaderboardResult)
		{
			if(m_ignoreAllPlayfabCallbacks)
			{
				return;
			}

			_clearMyLeaderboard();
			m_myLeaderboard = leaderboardResult.Leaderboard;
			for (int i = 0; i < m_myLeaderboard.Count; i++)
			{
				if (i == 0)
				{
					m_currentIndex = m_myLeaderboard[i].Position;
				}

				_setData(MyLeaderboardEntries[i], m_myLeaderboard[i]);
			}

			_checkScrollButtons();
		}

		private void _clearMyLeaderboard()
		{
			foreach(var entry in MyLeaderboardEntries)
			{
				entry.ResetData();
				entry.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Asks for the single top entry of the previous version, which is last week's winner. If
		/// that version doesn't exist, or the board is empty, the champion label shows the crowning
		/// term instead.
		/// </summary>
		private void _getChampion(string statName)
		{
			int version = m_currentVersion - 1;

			AsyncOperationInProcess = true;
			var myRequest = new GetLeaderboardRequest
			{
				MaxResultsCount = 1, // 1 entry at position 0
				StartPosition = 0,
				StatisticName = statName,
				Version = version
			};

			PlayFabClientAPI.GetLeaderboard(myRequest, result =>
			{
				if(result.Leaderboard.Count > 0)
				{
					_setChampion(result.Leaderboard[0]);
				}
				else
				{
					_setChampion(null);
				}
				AsyncOperationInProcess = false;
			}, error =>
			{
				if (error.Error == PlayFabErrorCode.LeaderboardVersionNotAvailable)
				{
					_setChampion(null);
					AsyncOperationInProcess = false;
					return;
				}

				if(!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getChampion(WEEKLY_LB_STAT);
				}))
				{
					AsyncOperationInProcess = false;
				}

			});
		}

		/// <summary>
		/// A null entry shows the localised crowning title with no score and leaves the static
		/// Champion unchanged.
		/// </summary>
		private void _setChampion(PlayerLeaderboardEntry entry)
		{
			if(entry == null)
			{
				var title = LocalizationManager.GetTranslation("MNU_CrowningChampion", true, 0, true, false, null, null);
				ChampionText.text = title;
				ChampionScore.text = "";
				return;
			}
			Champion = m_champion = entry;
			ChampionText.text = m_champion.DisplayName.IsNullOrEmpty() ? m_champion.PlayFabId : m_champion.DisplayName;
			ChampionScore.text = m_champion.StatValue.ToString();
		}

		/// <summary>
		/// Same version rule as _getAroundMe, but reads NumEntries rows from startIndex; a retry
		/// keeps the same start.
		/// </summary>
		private void _getByIndex(string statName, int startIndex)
		{
			int version = m_currentVersion;

			AsyncOperationInProcess = true;
			GetLeaderboardRequest myRequest;
			if(m_currentVersion <= 0)
			{
				myRequest = new GetLeaderboardRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					StartPosition = startIndex
				};
			}
			else
			{
				version = m_LastWeek ? m_currentVersion - 1 : m_currentVersion;
				myRequest = new GetLeaderboardRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					Version = version,
					StartPosition = startIndex
				};
			}

			PlayFabClientAPI.GetLeaderboard(myRequest, result =>
			{
				_onGotMyLeaderboardByIndex(result);
				AsyncOperationInProcess = false;
			}, error =>
			{
				if (error.Error == PlayFabErrorCode.LeaderboardVersionNotAvailable)
				{
					AsyncOperationInProcess = false;
					return;
				}

				if(!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getByIndex(WEEKLY_LB_STAT, startIndex);
				}))
				{
					AsyncOperationInProcess = false;
				}
			});
		}

		private void _onGotMyLeaderboardByIndex(GetLeaderboardResult leaderboardResult)
		{
			if(m_ignoreAllPlayfabCallbacks)
			{
				return;
			}

			_clearMyLeaderboard();
			m_myLeaderboard = leaderboardResult.Leaderboard;
			for (int i = 0; i < m_myLeaderboard.Count; i++)
			{
				if (i == 0)
				{
					m_currentIndex = m_myLeaderboard[i].Position;
				}
				_setData(MyLeaderboardEntries[i], m_myLeaderboard[i]);
			}

			_checkScrollButtons();
		}

		/// <summary>
		/// PlayFab returns the same result type for friend boards, so this shares
		/// _onGotMyLeaderboardByIndex with the main view.
		/// </summary>
		private void _getFriendsByIndex(string statName, int startIndex)
		{
			int version = m_currentVersion;

			AsyncOperationInProcess = true;
			GetFriendLeaderboardRequest myRequest;
			if(m_currentVersion <= 0)
			{
				myRequest = new GetFriendLeaderboardRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					StartPosition = startIndex
				};
			}
			else
			{
				version = m_LastWeek ? m_currentVersion - 1 : m_currentVersion;
				myRequest = new GetFriendLeaderboardRequest
				{
					MaxResultsCount = NumEntries,
					StatisticName = statName,
					Version = version,
					StartPosition = startIndex
				};
			}
            
			PlayFabClientAPI.GetFriendLeaderboard(myRequest, result =>
			{
				_onGotMyLeaderboardByIndex(result);
				AsyncOperationInProcess = false;
			}, error =>
			{
				if (error.Error == PlayFabErrorCode.LeaderboardVersionNotAvailable)
				{
					AsyncOperationInProcess = false;
					return;
				}
                
				if(!PlayfabAuthenticator.CanRetryOnError(error, ()=>
				{
					_getFriendsByIndex(WEEKLY_LB_STAT, startIndex);
                   
				}))
				{
					AsyncOperationInProcess = false;
				}
			});
		}

		/// <summary>
		/// Shows Position + 1 so ranks start at 1, and falls back to the PlayFab id when there is
		/// no display name. The player's own row takes the palette colour nearest red, every other
		/// row the one nearest black.
		/// </summary>
		private void _setData(LeaderBoardEntryController lbEntryController, PlayerLeaderboardEntry entry)
		{
			lbEntryController.gameObject.SetActive(true);
			lbEntryController.SetData(entry.Position + 1, entry.DisplayName.IsNullOrEmpty() ? entry.PlayFabId : entry.DisplayName, entry.StatValue);

			if(entry.PlayFabId == PlayfabAuthenticator.PlayFabID)
			{
				lbEntryController.SetColor(this.UIColorPalette.FindClosest(Color.red));
			}
			else
			{
				lbEntryController.SetColor(this.UIColorPalette.FindClosest(Color.black));
			}
		}

		/// <summary>
		/// Down is disabled when the last page came back with fewer than NumEntries rows, which
		/// means the end of the board. Up is disabled at position 0 or when no page is loaded yet
		/// (-1).
		/// </summary>
		private void _checkScrollButtons()
		{
			if (m_myLeaderboard != null && m_myLeaderboard.Count < NumEntries)
			{
				UIUtil.DisableSelectable(DownButton);
			}
			else
			{
				UIUtil.EnableSelectable(DownButton);
			}

			if(m_currentIndex <= 0)
			{
				UIUtil.DisableSelectable(UpButton);
			}
			else
			{
				UIUtil.EnableSelectable(UpButton);
			}
		}
		private void _onReturnClicked()
		{
			if(m_ReturnAction != null)
			{
				m_ReturnAction();
			}
		}

		/// <summary>
		/// Each write passes the inverse value to _enableClickables, so setting this property is
		/// how requests lock and unlock the UI.
		/// </summary>
		private bool AsyncOperationInProcess
		{ 
			get
			{
				return m_AsyncOperationInProcess;
			}

			set
			{
				m_AsyncOperationInProcess = value;
				_enableClickables(!m_AsyncOperationInProcess);
			}
		}

		/// <summary>
		/// Does nothing after OnDestroy. When re-enabling, it turns every button on and then lets
		/// _checkScrollButtons switch Up and Down back off where the page limits apply.
		/// </summary>
		private void _enableClickables(bool enable = true)
		{
			if(m_ignoreAllPlayfabCallbacks)
			{
				return;
			}

			UIUtil.EnableSelectable(ThisWeekButton, enable);
			UIUtil.EnableSelectable(LastWeekButton, enable);
			UIUtil.EnableSelectable(FriendsButton, enable);
			UIUtil.EnableSelectable(Top10Button, enable);
			UIUtil.EnableSelectable(UpButton, enable);
			UIUtil.EnableSelectable(DownButton, enable);
			_showSpinner(!enable);
			if(enable)
			{
				_checkScrollButtons();
			}
		}

		private void _showSpinner(bool show = true)
		{
			BusySpinner.SetActive(show);
		}
	}
}
