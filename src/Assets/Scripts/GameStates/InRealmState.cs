/*
 * Top-level realm state. On entry it marks the friend status as in-realm, disconnects voice, loads
 * the arena scene and sets up the local player, profile settings and camera height. When the scene
 * loads, _initScene either runs the camera intro and scroll, or starts an auto-join whose room is
 * built in OnConnectedToMaster. Without a pending auto-join, the sub-state then switches to
 * announcements or the main menu. While active it refreshes the friend status on a timer. A Photon
 * disconnect during a listed sub-state switches to the error state.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using SSTP;
using RALRENOR.GameModes;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RALRENOR.GameStates
{
	public class InRealmState : PhotonNetworkState
	{
		public ActiveRoomState ActiveRoomState;
		public Player PlayerPrefab;
		public FactionInfoList FactionInfoList;
		public GameState AnnouncementsState;
		public GameState MainMenuState;

		/// <summary>
		/// Sub-states during which a Photon disconnect is reported as an error. Disconnects in any
		/// other sub-state show nothing here.
		/// </summary>
		public List<GameState> StatesToNetworkErrorCheck;

		public RoomNameData RoomNameData;
		/// <summary>
		/// Camera fade-in for returning users. First-time users get FirstTimeFadeInDuration
		/// instead.
		/// </summary>
		public float FadeInDuration = 0.5f;
		public float FirstTimeFadeInDuration = 3f;
		/// <summary>
		/// Scroll delay for first entry and for first-time users. Later non-VR entries use
		/// WaitTimeBeforeScrollOpenReturningToRealm.
		/// </summary>
		public float WaitTimeBeforeScrollOpen = 1f;
		public float WaitTimeBeforeScrollOpenReturningToRealm = 1f;

		[Header("In seconds how long before writing status when idling")]
		public float StatusUpdateTimeout = 600f;

		/// <summary>
		/// On Oculus (20) and SteamVR (10) these are added to the floor height. Other platforms use
		/// 20 as an absolute camera height.
		/// </summary>
		public const float STARTING_REALM_HEIGHT = 20f;
		public const float STARTING_REALM_HEIGHT_VIVE = 10f;

		/// <summary>
		/// True until _initScene runs its full intro once. It selects the first-entry or returning
		/// start positions and scroll delay.
		/// </summary>
		private bool m_firstEntry = true;
		private float m_statusUpdateTimer;
		/// <summary>
		/// Friend status of a pending auto-join. When non-null, _onSceneLoaded skips the
		/// announcements and main-menu switch.
		/// </summary>
		private FriendStatus m_friendStatus;
		/// <summary>
		/// Set once announcements have been shown, so later scene loads go straight to the main
		/// menu.
		/// </summary>
		private bool m_seenAnnouncements;

		/// <summary>
		/// Copies the room and match data onto ActiveRoomState before switching the parent to it.
		/// </summary>
		public void SwitchToActiveRoomState
			(Room room, IMatchSettings matchSettings,
			 bool roomExists, bool joinAsSpectator,
			 bool alreadyJoinedRoom = false, bool isPracticeRoom = false)
		{
			ActiveRoomState.Room = room;
			ActiveRoomState.RoomExists = roomExists;
			ActiveRoomState.JoinedAsSpectator = joinAsSpectator;
			ActiveRoomState.AlreadyJoinedRoom = alreadyJoinedRoom;
			ActiveRoomState.IsPracticeRoom = isPracticeRoom;
			ActiveRoomState.MatchSettings = matchSettings;

			ParentState.SwitchState(ActiveRoomState);
		}

		/// <summary>
		/// Starts an online Photon connection using the local player's GUID as user ID. The room
		/// join itself happens later, in OnConnectedToMaster, from the stored friend status.
		/// </summary>
		public void AutoJoinRoom(FriendStatus friendStatus)
		{
			m_friendStatus = friendStatus;

			PhotonNetwork.offlineMode = false;
			PhotonNetwork.AuthValues = new AuthenticationValues();
			PhotonNetwork.AuthValues.UserId = Player.LocalPlayer.PlayerGUID;
			PhotonNetwork.ConnectUsingSettings(BootstrapMainUI.Instance.GameVersion);
			MainUI.Instance.PaperScroll.Open();
		}

		public override void OnConnectedToMaster()
		{
			// Acts only while an auto-join is pending. Both the bootstrap and local friend status
			// are then cleared in one assignment, so later master connections do not rejoin.
			if (BootstrapMainUI.Instance.FriendStatus == null)
			{
				return;
			}

			if (!PhotonNetwork.offlineMode)
			{
				ConnectToArena(m_friendStatus);
			}

			m_friendStatus = BootstrapMainUI.Instance.FriendStatus = null;
		}

		public void ConnectToArena(FriendStatus friendStatus)
		{
			// Each faction's string is compared against the friend's Map; anything unmatched stays
			// Neutral. The room uses the friend's room name, that faction and SV (0 when null),
			// and is joined as existing, not as a spectator.
			Faction faction = Faction.Neutral;

			if (friendStatus.Map == Faction.Human.GetString())
			{
				faction = Faction.Human;
			}
			else if (friendStatus.Map == Faction.Undead.GetString())
			{
				faction = Faction.Undead;
			}
			else if (friendStatus.Map == Faction.Demon.GetString())
			{
				faction = Faction.Demon;
			}

			int score = friendStatus.SV ?? 0;
			Room room = new Room(new RoomCreationOptions(friendStatus.RoomName, faction, score));
			SwitchToActiveRoomState(room, new VersusMatchSettings(0.50f, Faction.Human), true, false);
		}

		/// <summary>
		/// Non-VR only. Cancels the point-of-interest move, returns to the home POI, locks the
		/// camera there with zero duration and runs the intro-complete setup immediately.
		/// </summary>
		public void StopFlyIn()
		{
			if(!BootstrapMainUI.Instance.isVRMode)
			{
				Player.LocalPlayer.CancelPOILerp();
				PointsOfInterest poi = FindObjectOfType<PointsOfInterest>();
				poi.ReturnHome();
				Player.LocalPlayer.LockCameraTo(poi.HomePosition.transform, 0.0f);
				_onCameraIntroComplete();
				
			}
		}
		protected override void _onEnterState()
		{
			SingletonBehaviour<FriendsManager>.Instance.SetStatus(FriendStatus.eStatus.InRealm);
			TheTrialsController.HasBeenToRealm = true;

			try
			{
				//make sure we're clean on exiting
				PhotonVoiceNetwork.Disconnect();
			}
			catch (System.Exception)
			{
				Debug.LogError("#VOICE# " + System.Reflection.MethodBase.GetCurrentMethod().Name + " - PhotonVoiceNetwork.Disconnect() failed");
			}

			// The arena scene is taken from the faction info for Faction.Invalid.
			FactionInfoList.FactionInfo invalid = FactionInfoList.GetFactionInfoForFaction(Faction.Invalid);

			// Subscribing before LoadArena makes sure _onSceneLoaded receives this load.
			SceneManager.sceneLoaded += _onSceneLoaded;
			invalid.SceneData.LoadArena();
			BootstrapMainUI.Instance.CameraRig.VRControls.ResetCamera();
			MusicManager.Instance.Play(MusicManager.Category.Peacetime);

			MainUI.Instance.PaperScroll.ClearPages();

			_setRoomNamesViaData();

			// The player is created once and survives scene loads. Later entries reuse
			// Player.LocalPlayer, which the floor-height lookup below relies on.
			if (Player.LocalPlayer == null)
			{
				DontDestroyOnLoad(Instantiate(PlayerPrefab));
			}

			_initPlayerProfileSettings(PlayerProfile.CurrentPlayer);
			Telemetry.Instance.DispatchEvents();

			if (ScaledViewManager.Instance != null)
			{
				ScaledViewManager.Instance.ResetSettings();
			}
		}

		private void _setRoomNamesViaData()
		{
			// Room's name word lists are set only when RoomNameData is assigned.
			if (RoomNameData != null)
			{
				Room.SetRoomNameAdjectives(RoomNameData.RoomAdjectives);
				Room.SetRoomNameNouns(RoomNameData.RoomNouns);

			}
		}

		private void _initPlayerProfileSettings(PlayerProfile player)
		{
			VRRig cameraRig = BootstrapMainUI.Instance.CameraRig;
			bool isOculus = cameraRig.VRControls.m_controllerPlatform == ControllerSetup.ControllerPlatform.Oculus ||
			                cameraRig.VRControls.m_controllerPlatform == ControllerSetup.ControllerPlatform.SteamVR;
			isOculus = true;

			PUNVoiceController.Instance.Init(player.VoiceSettings, isOculus);
			ProximityManager.Instance.Init(player.PersonalSpaceSettings);
			ComfortSettingsData comfortSettings = player.ComfortSettings;

			PlayerProfile.SetTunnelling(comfortSettings.m_vignetteOn);
			ControllerSetup controllerSetup = FindObjectOfType<ControllerSetup>();

			// ControlMethodIndex is cast directly to PointerMode, so stored values must follow the
			// enum's ordering.
			ControllerSetup.PointerMode pointerMode = (ControllerSetup.PointerMode) comfortSettings.ControlMethodIndex;
			// On Oculus without Touch controllers, gaze pointing is forced and the profile's
			// forward movement control is overwritten to gaze as well.
			if (controllerSetup.controllerPlatform == ControllerSetup.ControllerPlatform.Oculus
			    && !ControllerLogic.AreTouchControlsConnected())
			{
				pointerMode = ControllerSetup.PointerMode.Gaze;
				PlayerProfile.CurrentPlayer.ComfortSettings.ForwardMovementControl = (int)ComfortSettingsData.eForwardMovementControl.Gaze;
			}

			controllerSetup.SwitchPointerMode(pointerMode);

			// Example: with floor height 2, SteamVR starts the camera at 12 and Oculus at 22. Any
			// other platform starts at 20 regardless of the floor.
			if (cameraRig.VRControls.m_controllerPlatform == ControllerSetup.ControllerPlatform.SteamVR)
			{
				cameraRig.CameraHeight = Player.LocalPlayer.GetFloorHeight() + STARTING_REALM_HEIGHT_VIVE;
			}
			else if (cameraRig.VRControls.m_controllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
			{
				cameraRig.CameraHeight = Player.LocalPlayer.GetFloorHeight() + STARTING_REALM_HEIGHT;
			}
			else
			{
				cameraRig.CameraHeight = STARTING_REALM_HEIGHT;
			}
		}

		private void _updateStatus()
		{
			m_statusUpdateTimer = 0f;
			FriendsManager.Instance.SetStatus(FriendStatus.eStatus.InRealm);
		}

		protected override void _onUpdateState(float delta)
		{
			// Once more than StatusUpdateTimeout seconds (600 by default) accumulate,
			// _updateStatus rewrites InRealm and resets the timer, so an idle player refreshes
			// roughly every ten minutes.
			m_statusUpdateTimer += Time.deltaTime;
			if (m_statusUpdateTimer > StatusUpdateTimeout)
			{
				_updateStatus();
			}

			PlayerProfile cp = PlayerProfile.CurrentPlayer;
			if (cp != null)
			{
				// The display name is pushed every frame from the current profile, whenever one
				// exists.
				PlayerProfile.UpdateDisplayName(cp.Name);
			}
		}

		protected override void _onExitState()
		{
			MainUI.Instance.ToggleArrowsActive(false);
			MainUI.Instance.PaperScroll.UnlockCameraIfNonVR(false);
			MainUI.Instance.PaperScroll.Close(null, false);
			FactionInfoList.GetFactionInfoForFaction(Faction.Invalid);
			Telemetry.Instance.DispatchEvents();
		}

		public override void OnConnectionFail(DisconnectCause cause)
		{
			// Stored so the disconnect message in OnDisconnectedFromPhoton can include the cause.
			DisconnectCause = cause;
		}

		public override void OnDisconnectedFromPhoton()
		{
			// NOTE: For listening to our own states marked above, if any of those states call this then
			// we should display an error if its not a player voluntary disconnect
			if (CurrentSubState != null)
			{
				foreach (var gameState in StatesToNetworkErrorCheck)
				{
					// Only the first matching sub-state triggers the error, because the loop
					// breaks after switching.
					if (CurrentSubState == gameState)
					{
						Debug.Log("#photon# InRealmState OnDisconnectedFromPhoton() was called by PUN");

						ErrorState.SetTitle(LocalizationManager.GetTranslation("MNU_DisconnectedFromServer"));
						ErrorState.SetMessage(LocalizationManager.GetTranslation("MNU_DisconnectMessage") + "\n\n" +
						                      DisconnectCause);
						SwitchState(ErrorState);

						MainUI.Instance.PaperScroll.PopAllButOnePage(false);
						break;
					}
				}
			}
		}

		public override void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
		}

		private void _initScene()
		{
			bool isFirstTime = PlayerProfile.CurrentPlayer.FirstTimeUser;
			Player localPlayer = Player.LocalPlayer;

			localPlayer.UpdateControlMode();
			localPlayer.EnabledControllerLogic();
			RaycasterManager.Instance.EnableGraphicRaycasters();

			// Determine if the user is coming back from an auto-join request
			FriendStatus friendStatus = BootstrapMainUI.Instance.FriendStatus;
			if (friendStatus != null)
			{
				// With a pending friend status and working authentication it auto-joins and skips
				// the intro entirely. On a network problem the friend status is dropped and the
				// normal intro runs.
				if (!PlayfabAuthenticator.IsAuthenticated || PlayfabAuthenticator.ShowOfflineMessage)
				{
					// Nope, there's a network error, so clear everything out and default to
					// regular experience
					m_friendStatus = BootstrapMainUI.Instance.FriendStatus = null;
				}
				else
				{
					_startGame(friendStatus);
					return;
				}
			}

			VRRig vrRig = BootstrapMainUI.Instance.CameraRig;

			// Example: by default a first-time user fades in over 3 s, others over 0.5 s.
			float fadeInDuration = isFirstTime ? FirstTimeFadeInDuration : FadeInDuration;
			BootstrapMainUI.Instance.CameraRig.FadeIn(fadeInDuration);

			// Non-VR returning users fly in from a start POI chosen by m_firstEntry. VR and
			// first-time users are placed at the rig's spawn point.
			if (!BootstrapMainUI.Instance.isVRMode && !isFirstTime)
			{
				PointsOfInterest poi = FindObjectOfType<PointsOfInterest>();

				if (poi != null)
				{
					StartingPositionsMap map = poi.GetComponent<StartingPositionsMap>();
					if (map != null)
					{
						if (m_firstEntry)
						{
							poi.SetStartingPositions(map.FirstRealmEnterPosition);
						}
						else
						{
							poi.SetStartingPositions(map.ReturningToRealmPosition);
						}

						poi.ReturnToStart();
					}

					float scrollOpenDelay = m_firstEntry ? WaitTimeBeforeScrollOpen : WaitTimeBeforeScrollOpenReturningToRealm;

					// set camera to current position
					vrRig.transform.position = poi.CurrentPosition.transform.position;
					vrRig.transform.rotation = poi.CurrentPosition.transform.rotation;
					// POIs stay disabled during the fly-in. _onCameraIntroComplete re-enables them
					// when MoveToNextPOI finishes.
					localPlayer.SetPOIsEnabled(false);

					Player.LocalPlayer.MoveToNextPOI(_onCameraIntroComplete, true);

					// The scroll opens after the delay while the fly-in is still running.
					StartCoroutine(_waitThenOpenScrollRoutine(scrollOpenDelay));
				}
			}
			else
			{
				vrRig.transform.position = vrRig.InitialSpawnPoint.position;
				vrRig.transform.rotation = vrRig.InitialSpawnPoint.rotation;

				// First-time users get the scroll shown and opened after the delay. In non-VR mode
				// their fly-in is cut short by StopFlyIn.
				if (isFirstTime)
				{
					MainUI.Instance.PaperScroll.Show(true);
					StartCoroutine(_waitThenOpenScrollRoutine(WaitTimeBeforeScrollOpen));
					if (!BootstrapMainUI.Instance.isVRMode)
					{
						StopFlyIn();
					}
				}
				else // Don't delay showing the first page
				{
					MainUI.Instance.PaperScroll.Open();
				}
			}

			// Reached only on the full intro path. The auto-join return above leaves m_firstEntry
			// unchanged.
			m_firstEntry = false;

		}

		private void _onSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			// Unsubscribing first makes the handler run once per LoadArena.
			SceneManager.sceneLoaded -= _onSceneLoaded;
			_initScene();
			if (m_friendStatus != null) return; // joining a friend's arena: the main menu would disconnect

			bool isFirstTime = PlayerProfile.CurrentPlayer.FirstTimeUser;
			// Announcements are shown at most once per instance and never to first-time users.
			// They also require a config that reports one unseen relative to LastAnnouncementSeen.
			if (!m_seenAnnouncements && !isFirstTime &&
				PlayfabConfig.Config != null &&
				PlayfabConfig.Config.HasUnseenAnnouncement(PlayerProfile.CurrentPlayer.LastAnnouncementSeen))
			{
				SwitchState(AnnouncementsState);
				m_seenAnnouncements = true;
				return;
			}

			SwitchState(MainMenuState);
		}

		private void _onCameraIntroComplete()
		{
			// Restores POI navigation, arrows and chat once the camera intro ends or is skipped.
			Player.LocalPlayer.SetPOIsEnabled(true);
			MainUI.Instance.ToggleArrowsActive(true);
			ChatController.Instance.gameObject.SetActive(true);
		}

		private IEnumerator _waitThenOpenScrollRoutine(float wait)
		{
			// The delay is in scaled game time, since WaitForSeconds is used.
			yield return new WaitForSeconds(wait);
			MainUI.Instance.PaperScroll.Open();
		}

		private void _startGame(FriendStatus friendStatus)
		{
			// Wrapper that starts the same auto-join connection as AutoJoinRoom.
			AutoJoinRoom(friendStatus);
		}

	}
}
