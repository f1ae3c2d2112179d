/*
 * A ScriptableObject asset whose methods, mostly shown as Odin inspector buttons in foldout
 * groups, act on the running game's singletons and scene objects. Serialized fields on the asset
 * supply inputs such as the profile file name and the friend ID. The static render flags and the
 * lobby name live outside the asset and are shared across the process. Every destroy path except
 * DestroyAllUnits goes through DestroyEntity, which deals damage equal to max health via
 * DamageEntity. Friend, status and leaderboard requests are asynchronous, and their callbacks only
 * write results to the log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "RALRENOR/DebugCommands")]
public class DebugCommands : ScriptableObject
{
	public LayerMask TacticsModeIgnoreLayers;

	[InfoBox("Try not to check in changes to these unless we all want them. Thanks!", InfoMessageType.Info)]
	[FoldoutGroup("Parameters")]
	public float FastModeSpeed = 5f;

	[FoldoutGroup("Parameters")]
	public float TimeScaleMod = 1.1f;

	[FoldoutGroup("Player Profile")]
	public string DebugPlayerProfileFile = RALRENOR.PlayerProfile.ProfileFileName;

	/// <summary>
	/// Target ID for the invite, accept, unfriend and status buttons; set it in the asset before
	/// pressing them.
	/// </summary>
	public string FriendID = "0123456789ABCDEF";

	[FoldoutGroup("Render")]
	public static bool EnableRenderOptions;

	[FoldoutGroup("Render")]
	public static bool IceGolemProjector = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemStatusEffect = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemMesh = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemSpike = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemGibs = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemShrinkGibs = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemGibParticles = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemAnimator = true;

	[FoldoutGroup("Render")]
	public static bool IceGolemGibColliders = true;

	public static string LastUsedLobby { get; set; }

	[Button]
	[FoldoutGroup("Time")]
	public void ToggleFastMode()
	{
	}

	[Button]
	[FoldoutGroup("Time")]
	public void TogglePauseMode()
	{
	}

	public void IncreaseSpeed()
	{
	}

	public void DecreaseSpeed()
	{
	}

	[Button]
	[FoldoutGroup("Time")]
	public void SkipRound()
	{
		// Only raises a static flag; nothing is skipped inside this method.
		RALRENOR.RALRENORDebug.SkipRound = true;
	}

	[Button]
	[FoldoutGroup("Player Profile")]
	public void ClearPlayerProfile()
	{
		// The in-memory player is replaced with a fresh profile first, and that profile is then
		// saved, so the file on disk is overwritten with the new profile too.
		RALRENOR.PlayerProfile.SetCurrentPlayer(RALRENOR.PlayerProfile.CreateNew());
		RALRENOR.PlayerProfile.CurrentPlayer.saveToFile(DebugPlayerProfileFile);
	}

	[Button]
	[FoldoutGroup("Player Profile")]
	public static void OpenPlayerProfile()
	{
		System.Diagnostics.Process.Start("player.json");
	}

	[FoldoutGroup("Player Profile")]
	public void LoadPlayerProfile()
	{
		// The profile is loaded from DebugPlayerProfileFile and at once saved back to the same
		// file, so the file is rewritten by saveToFile.
		RALRENOR.PlayerProfile.SetCurrentPlayer(RALRENOR.PlayerProfile.LoadFromFile(DebugPlayerProfileFile));
		RALRENOR.PlayerProfile.CurrentPlayer.saveToFile(DebugPlayerProfileFile);
	}

	[FoldoutGroup("Player Profile")]
	public void SavePlayerProfile()
	{
		RALRENOR.PlayerProfile.CurrentPlayer.saveToFile(DebugPlayerProfileFile);
	}

	[Button]
	[FoldoutGroup("Player Profile")]
	public void CalibrateMic()
	{
		SingletonBehaviour<SSTP.PUNVoiceController>.Instance.Calibrate();
	}

	[Button]
	[FoldoutGroup("AI")]
	public void PrintAIGraph()
	{
	}

	[Button]
	[FoldoutGroup("AI")]
	public void ToggleAIEnabled()
	{
		// Flips a static flag shared by all AIPlayer code, then logs the new value.
		RALRENOR.AI.AIPlayer.AIEnabled = !RALRENOR.AI.AIPlayer.AIEnabled;
		Debug.Log("setting AIEnabled:" + RALRENOR.AI.AIPlayer.AIEnabled.ToString());
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public void DestroyThing(int seatNumber, string name_ = "unit")
	{
		// Entities match by case-insensitive substring of their name. With the default "unit", an
		// entity named "ArcherUnit" in that seat's god matches, and so does every other name
		// containing "unit".
		RALRENOR.God god = RALRENOR.Net.GameManager.Instance.GetGodInSeat(seatNumber);
		foreach (RALRENOR.Entities.Entity entity in RALRENOR.Entities.EntityManager.Instance.GetAllEntitiesOfGod(god))
		{
			if (entity.name.ToLower().Contains(name_.ToLower()))
			{
				DestroyEntity(entity);
			}
		}
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public void DestroyAllUnits()
	{
		// Goes straight to EntityManager for units of every god, bypassing the DestroyEntity
		// damage path.
		RALRENOR.Entities.EntityManager.Instance.DestroyAllEntities(RALRENOR.EntityType.Unit);
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public void DestroySeat0Towers()
	{
		_destroySeatTowers(0);
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public void DestroySeat1Towers()
	{
		_destroySeatTowers(1);
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public void DestroyAllTowers()
	{
		_destroySeatTowers(0);
		_destroySeatTowers(1);
	}

	[Button]
	[FoldoutGroup("Destroy")]
	public static void DestroyFlagTower(int seatNumber, int towerIndex)
	{
		RALRENOR.God god = RALRENOR.Net.GameManager.Instance.GetGodInSeat(seatNumber);
		// towerIndex selects from that god's FlagTower entities in the order GetEntitiesOfGod
		// returns them.
		DestroyEntity(RALRENOR.Entities.EntityManager.Instance.GetEntitiesOfGod(god, RALRENOR.EntityType.FlagTower, null)[towerIndex]);
	}

	private static void _destroySeatTowers(int seatNumber)
	{
		RALRENOR.God god = RALRENOR.Net.GameManager.Instance.GetGodInSeat(seatNumber);
		// DestroyEntity runs on each of the god's entities of EntityType.Tower; FlagTower is a
		// separate value, which DestroyFlagTower handles.
		RALRENOR.Entities.EntityManager.Instance.MapEntitiesOfGod(god, DestroyEntity, RALRENOR.EntityType.Tower, null);
	}

	public static void DestroyEntity(RALRENOR.Entities.Entity entity)
	{
		// Kills through TakeDamage rather than removing the object. For example, with MaxHealth
		// 500, DamageEntity is called with 500.
		DamageEntity(entity, entity.CurrentBattleStats.MaxHealth);
	}

	public static void DamageEntity(RALRENOR.Entities.Entity entity, float damage)
	{
		// The damage is attributed to the owner's opponent god, with a zero position and
		// EntityType.Invalid as the source type.
		entity.TakeDamage(entity.OwnerGod.GetOpponent(), Vector3.zero, damage, true, 0f, 0f, RALRENOR.EntityType.Invalid, false, null, false);
	}

	[Button]
	[FoldoutGroup("Control")]
	public void UseGaze()
	{
		// These pointer buttons need a ControllerSetup in a loaded scene, because FindObjectOfType
		// returns null otherwise and the call then throws.
		FindObjectOfType<ControllerSetup>().SwitchPointerMode(ControllerSetup.PointerMode.Gaze);
	}

	[Button]
	[FoldoutGroup("Control")]
	public void UseLeftHand()
	{
		FindObjectOfType<ControllerSetup>().SwitchPointerMode(ControllerSetup.PointerMode.LeftHand);
	}

	[Button]
	[FoldoutGroup("Control")]
	public void UseRightHand()
	{
		FindObjectOfType<ControllerSetup>().SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
	}

	[Button]
	[FoldoutGroup("Control")]
	public void UseRightHandBezier()
	{
		FindObjectOfType<ControllerSetup>().SwitchPointerMode(ControllerSetup.PointerMode.RightHandBezier);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void GetSteamFriends()
	{
		SingletonBehaviour<SSTP.FriendsManager>.Instance.GetFriends(null, false, true);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void ImportOculusFriends()
	{
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void GetOnlineFriends()
	{
		// onUpdateFriendList is the completion callback; it reads PhotonNetwork.Friends instead of
		// taking a result argument.
		SingletonBehaviour<SSTP.FriendsManager>.Instance.GetOnlineFriends(onUpdateFriendList);
	}

	private void onUpdateFriendList()
	{
		// Each Photon friend is logged with a #FRIENDS# prefix so the console can be filtered.
		for (int i = 0; i < PhotonNetwork.Friends.Count; i++)
		{
			FriendInfo friend = PhotonNetwork.Friends[i];
			Debug.LogFormat("#FRIENDS#{0}", friend);
		}
	}

	/// <summary>
	/// Collects the IDs of immediate Steam friends by index. GetFriendCount and GetFriendByIndex
	/// must use the same flag, or the indices will not line up.
	/// </summary>
	private List<Steamworks.CSteamID> _getSteamFriends()
	{
		List<Steamworks.CSteamID> friends = new List<Steamworks.CSteamID>();
		int friendCount = Steamworks.SteamFriends.GetFriendCount(Steamworks.EFriendFlags.k_EFriendFlagImmediate);
		for (int i = 0; i < friendCount; i++)
		{
			Steamworks.CSteamID friendId = Steamworks.SteamFriends.GetFriendByIndex(i, Steamworks.EFriendFlags.k_EFriendFlagImmediate);
			friends.Add(friendId);
		}
		return friends;
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void GetFriendsLeaderboard()
	{
		// Requests the friend leaderboard for the total_wins statistic; the answer arrives later
		// on one of the two callbacks below.
		PlayFab.PlayFabClientAPI.GetFriendLeaderboard(
			new PlayFab.ClientModels.GetFriendLeaderboardRequest { StatisticName = "total_wins" },
			OnFriendLeaderboardSuccess,
			OnFriendLeaderboardFailure);
	}

	private void OnFriendLeaderboardSuccess(PlayFab.ClientModels.GetLeaderboardResult result)
	{
		foreach (PlayFab.ClientModels.PlayerLeaderboardEntry entry in result.Leaderboard)
		{
			Debug.Log("#PLAYFAB#  Name: " + entry.DisplayName + ", Position: " + entry.Position + ", Wins: " + entry.StatValue);
		}
	}

	private void OnFriendLeaderboardFailure(PlayFab.PlayFabError error)
	{
		Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + "Here's some debug information:");
		Debug.LogError("#PLAYFAB# " + __FUNCTION_._ + error.GenerateErrorReport());
	}

	[Button]
	[FoldoutGroup("Misc")]
	public static void DebugRoomAdjust(int rooms = 1)
	{
		RALRENOR.UI.Controllers.JoinRoomController controller = FindObjectOfType<RALRENOR.UI.Controllers.JoinRoomController>();
		// The sign of rooms picks the action. A positive value adds that many debug rooms, and a
		// negative value removes its absolute value, so -3 calls DebugRemoveRooms(3). Zero, or no
		// JoinRoomController, does nothing.
		if (controller && rooms > 0)
		{
			controller.DebugAddRooms(rooms);
		}
		if (controller && rooms < 0)
		{
			controller.DebugRemoveRooms(-rooms);
		}
	}

	[Button]
	[FoldoutGroup("Misc")]
	public static void RoomsPerPage(int rooms = 8)
	{
		// Overwrites the page size on the first RoomListController found.
		FindObjectOfType<RALRENOR.UI.Controllers.RoomListController>().ItemsPerPage = rooms;
	}

	[Button]
	[FoldoutGroup("Misc")]
	public static void WinAllTrials()
	{
		foreach (RALRENOR.GameModes.Trials.TrialInstance trial in RALRENOR.GameModes.Trials.TheTrialsInstance.Instance.Trials)
		{
			foreach (RALRENOR.GameModes.Trials.MatchData match in trial.TrialData.Matches)
			{
				// Every match of every trial gets a result built from the same fixed arguments (1,
				// 0, 3, 123f), which is recorded with AddMatchResult.
				RALRENOR.GameModes.Trials.MatchResult result = new RALRENOR.GameModes.Trials.MatchResult(match, 1, 0, 3, 123f);
				trial.AddMatchResult(result);
			}
		}
	}

	[Button]
	[FoldoutGroup("Render")]
	public void FXQualityHigh()
	{
		RALRENOR.LocalSettings.GraphicsData.fxQlty = SSTP.GraphicsSettingsData.FXQuality.high;
	}

	[Button]
	[FoldoutGroup("Render")]
	public void FXQualityLow()
	{
		RALRENOR.LocalSettings.GraphicsData.fxQlty = SSTP.GraphicsSettingsData.FXQuality.low;
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void SetTimeScale(float timeScale)
	{
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void InviteFriend()
	{
		// Passes FriendID with null callbacks, so the outcome is not reported here.
		SingletonBehaviour<SSTP.FriendsManager>.Instance.InviteFriend(FriendID, null, null);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void AcceptInvite()
	{
		SingletonBehaviour<SSTP.FriendsManager>.Instance.AcceptInvite(FriendID, null, null);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void UnFriend()
	{
		SingletonBehaviour<SSTP.FriendsManager>.Instance.UnFriend(FriendID, null, null);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void GetFriendStatus()
	{
		// Of the friend requests, only this one passes a success handler, which parses the
		// response and logs it.
		SingletonBehaviour<SSTP.FriendsManager>.Instance.GetStatus(FriendID, _onGetStatusSuccess, null);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void SetFriendStatus()
	{
		SingletonBehaviour<SSTP.FriendsManager>.Instance.SetStatus(SSTP.FriendStatus.eStatus.InRealm, null, null, null, null, null);
	}

	[Button]
	[FoldoutGroup("Friends")]
	public void UnFriendAllOculusFriends()
	{
	}

	public void _onGetStatusSuccess(SSTP.CloudScriptFriendResponse response)
	{
		// response.data is turned back into text and parsed with JsonUtility, so FriendStatus
		// field names must match the JSON keys.
		SSTP.FriendStatus status = JsonUtility.FromJson<SSTP.FriendStatus>(response.data.ToString());
		Debug.Log("#DEV#" + __FUNCTION_._ + "status: " + status.ToString());
	}

	[Button]
	[FoldoutGroup("Audio")]
	public void IncreaseThreshold()
	{
		SingletonBehaviour<SSTP.PUNVoiceController>.Instance.IncreaseThreshold(false);
	}

	[Button]
	[FoldoutGroup("Audio")]
	public void DecreaseThreshold()
	{
		SingletonBehaviour<SSTP.PUNVoiceController>.Instance.DecreaseThreshold(false);
	}

	[Button]
	[FoldoutGroup("Achievements")]
	public void ResetStatsAndAchievements()
	{
		// Outside play mode the manager is never touched; only an error is logged.
		if (Application.isPlaying)
		{
			bool success = false;
			RALRENOR.Achievement.AchievementManager manager = RALRENOR.Achievement.AchievementManager.Instance;
			if (manager != null)
			{
				try
				{
					success = manager.ResetStatsAndAchievements();
				}
				catch (InvalidOperationException)
				{
					RALRENORLog.Error("Need to load stats before we can reset them.  Do be patient.");
				}
			}
			// Reached with success false when the manager is missing, when it threw, or when it
			// returned false.
			if (!success)
			{
				RALRENORLog.Error("Failed to reset achievements; probably your fault.");
				return;
			}
		}
		else
		{
			RALRENORLog.Error("Cannot reset achievements while in edit mode, numbskull.");
		}
	}

	[Button]
	[FoldoutGroup("Startup")]
	public void AutoConnect(string roomName, string map = "Neutral", string statVersion = "30")
	{
		// The JSON is built by plain concatenation. roomName and map go inside quotes, while
		// statVersion is inserted unquoted as a number, so it must be numeric text and the names
		// must contain no quotes. For example, roomName "R1" yields
		// "RoomName":"R1","Map":"Neutral","SV":30.
		string connectString = "{\"Status\":\"InArena\",\"RoomName\":\"" + roomName + "\",\"Map\":\"" + map + "\",\"SV\":" + statVersion + ",\"TimeStamp\":1556210279}";
		Debug.Log("#DEBUG# JOINGAME argument found - connectString: " + connectString);
		SSTP.FriendStatus friendStatus = new SSTP.FriendStatus();
		RALRENOR.JsonUtil.Deserialize<SSTP.FriendStatus>(connectString, ref friendStatus);
		// The parsed status is stored on BootstrapMainUI; this method does not join anything
		// itself.
		RALRENOR.BootstrapMainUI.Instance.FriendStatus = friendStatus;
	}

	[Button]
	[FoldoutGroup("Misc")]
	public void ToggleTooltips()
	{
		// Flips ControlsSettings.m_stt, then passes the new value to CameraRig.ToggleTooltips so
		// the rig and the profile agree.
		RALRENOR.PlayerProfile.CurrentPlayer.ControlsSettings.m_stt = !RALRENOR.PlayerProfile.CurrentPlayer.ControlsSettings.m_stt;
		RALRENOR.BootstrapMainUI.Instance.CameraRig.ToggleTooltips(RALRENOR.PlayerProfile.CurrentPlayer.ControlsSettings.m_stt);
	}
}
