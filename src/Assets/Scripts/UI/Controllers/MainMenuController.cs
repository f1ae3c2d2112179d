/*
 * Builds the main menu. Awake hooks each assigned button to a private handler that fires the
 * matching Event through the base controller's handler table, and callers subscribe with
 * AddEventHandler. When the authenticator reports no authentication or flags an offline message,
 * Awake disables the quick match, arenas and friends buttons. SetPlayerData fills in the name, the
 * rank title of the highest mask for the player's level, and the XP text and bar.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class MainMenuController : FriendUpdateController
	{
		/// <summary>
		/// Each value is cast to int as the handler key in both AddEventHandler and the click
		/// methods, so subscribers and triggers stay matched through this enum.
		/// </summary>
		public enum Event
		{
			QuickMatchPressed,
			ArenasPressed,
			SinglePlayerPressed,
			CodexPressed,
			AchievementsPressed,
			SocialPressed,
			SettingsPressed,
			BackClicked,
			AnnouncementsClicked
		}

		public Button QuickMatchButton;
		public Button ArenasButton;
		public Button SinglePlayerButton;
		public Button CodexButton;
		public Button AchievementsButton;
		public Button FriendsButton;
		public Button SettingsButton;
		public Button BackButton;
		public Button AnnouncementsButton;
		public TextMeshProUGUI PlayerNameText;
		public TextMeshProUGUI PlayerRankText;
		public TextMeshProUGUI PlayerTotalXPText;
		public PlayerXpBar PlayerXPBar;
		public Color XPBarColour = Color.red;
		public GodLevels GodLevels;
		public MaskData MaskList;

		public override void Awake()
		{
			base.Awake();

			// Each button is optional; an unassigned one simply gets no listener.
			if (QuickMatchButton != null)
			{
				QuickMatchButton.onClick.AddListener(_quickMatchClicked);
			}
			if (ArenasButton != null)
			{
				ArenasButton.onClick.AddListener(_arenasClicked);
			}
			if (SinglePlayerButton != null)
			{
				SinglePlayerButton.onClick.AddListener(_singlePlayerClicked);
			}
			if (CodexButton != null)
			{
				CodexButton.onClick.AddListener(_codexClicked);
			}
			if (AchievementsButton != null)
			{
				AchievementsButton.onClick.AddListener(_achievementsClicked);
			}
			if (FriendsButton != null)
			{
				FriendsButton.onClick.AddListener(_friendsClicked);
			}
			if (SettingsButton != null)
			{
				SettingsButton.onClick.AddListener(_settingsClicked);
			}
			if (BackButton != null)
			{
				BackButton.onClick.AddListener(_backClicked);
			}
			if (AnnouncementsButton != null)
			{
				AnnouncementsButton.onClick.AddListener(_announcementsClicked);
			}

			// The three disables are applied once, at wake, and nothing in this class re-enables
			// them later.
			if (!PlayfabAuthenticator.IsAuthenticated || PlayfabAuthenticator.ShowOfflineMessage)
			{
				UIUtil.DisableSelectable(QuickMatchButton);
				UIUtil.DisableSelectable(ArenasButton);
				UIUtil.DisableSelectable(FriendsButton);
			}
		}

		public void HideAnnouncementsButton()
		{
			AnnouncementsButton.gameObject.SetActive(false);
		}

		public void ShowAnnouncementsButton()
		{
			AnnouncementsButton.gameObject.SetActive(true);
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		public override bool IsModal()
		{
			return true;
		}

		void _quickMatchClicked()
		{
			_triggerHandlerIfPresent((int)Event.QuickMatchPressed);
		}

		void _arenasClicked()
		{
			_triggerHandlerIfPresent((int)Event.ArenasPressed);
		}

		void _singlePlayerClicked()
		{
			_triggerHandlerIfPresent((int)Event.SinglePlayerPressed);
		}

		void _codexClicked()
		{
			_triggerHandlerIfPresent((int)Event.CodexPressed);
		}

		void _achievementsClicked()
		{
			_triggerHandlerIfPresent((int)Event.AchievementsPressed);
		}

		void _friendsClicked()
		{
			_triggerHandlerIfPresent((int)Event.SocialPressed);
		}

		void _settingsClicked()
		{
			_triggerHandlerIfPresent((int)Event.SettingsPressed);
		}

		void _backClicked()
		{
			_triggerHandlerIfPresent((int)Event.BackClicked);
		}

		void _announcementsClicked()
		{
			_triggerHandlerIfPresent((int)Event.AnnouncementsClicked);
		}

		protected override void _onShown()
		{
		}

		protected override void _onHidden()
		{
		}

		public void SetPlayerData(PlayerProfile profile)
		{
			PlayerNameText.text = profile.Name;
			// The rank line shows the title of the highest-ranked mask available at the profile's
			// level, set as a localization term rather than as raw text.
			MaskData.MaskAndLevel highestMask = MaskList.GetHighestRankedMaskForLevel(profile.Level);
			PlayerRankText.SetLocTerm(highestMask.MaskTitleID);

			_initXpBar(profile);
		}

		void _initXpBar(PlayerProfile profile)
		{
			// The ratio defaults to a full bar and changes only when a next level exists.
			float xpRatio = 1.0f;
			int playerXP = profile.DivinityPoints;

			GodLevels.UserLevel currentLevel = GodLevels.GetLevel(profile.Level);
			GodLevels.UserLevel nextLevel = GodLevels.GetLevel(profile.Level + 1);

			// The text shows XP against the next level's requirement when there is one, otherwise
			// against the current level's; for example, 350 points with a next level needing 500
			// gives 350/500.
			int xpToDisplay = currentLevel.XpRequiredPerLevel;
			if (nextLevel != null)
			{
				xpRatio = GodLevels.GetXPRatioRequiredForLevel(playerXP, currentLevel.Level);
				xpToDisplay = nextLevel.XpRequiredPerLevel;
			}

			// Max level overrides both the text and the ratio, forcing a full bar whatever the
			// next-level lookup produced.
			if (XPAndLevel.IsMaxLevel(GodLevels, currentLevel.Level))
			{
				PlayerTotalXPText.SetLocTerm("MNU_MaxLevel");
				xpRatio = 1.0f;
			}
			else
			{
				string xpNumbers = playerXP + "/" + xpToDisplay;
				PlayerTotalXPText.SetLocTerm("MNU_XpReward", "XP", xpNumbers);
			}

			PlayerXPBar.Init(xpRatio, currentLevel.Level, 1.0f, XPBarColour);
		}
	}
}
