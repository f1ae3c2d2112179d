/*
 * Runs everything tied to being inside a room. On entry it claims the static Instance and runs a
 * staged load from the realm into the arena and map scenes. It then switches to the create, join
 * or quick-join substate. A load is a LoadOperation holding an ordered LoadingStage array, and
 * _updateLoading performs at most one stage per update; only the fading stages wait. Three
 * sequences are built: LoadFromRealm, LoadNewArena and LoadToRealm. Quitting runs LoadToRealm,
 * whose done callback tears down room objects, leaves the Photon room and clears Instance. Card
 * queries are forwarded to a provider made from MatchSettings.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using SSTP;
using RALRENOR.AI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RALRENOR.GameStates {
	// Contains status that shouldn't persist when the active room is left
	public class ActiveRoomState : PhotonNetworkState, ICardInfoProvider {

		/// <summary>
		/// Overwritten with the arena scene name each time LoadArenaScene runs.
		/// </summary>
		public string RoomScene = "_RALRENOR/Scenes/scenery/Realm";
		public float DefaultFadeDuration = 0.5f;

		public GameState CreateRoomState;
		public GameState JoinRoomState;
		public GameState QuickJoinRoomState;

		public GameObject RoomSystemsPrefab;
		public GameObject MapSystemsPrefab;
		public GameObject AIPlayerPrefab;
		public MaskData MaskList;
		public FactionInfoList FactionInfoList;

		public static ActiveRoomState Instance { get; private set; }

		public RALRENOR.Room Room {  get; set; }
		public bool RoomExists { get; set; }
		public bool JoinedAsSpectator { get; set; }
		public bool AlreadyJoinedRoom { get; set; }
		public bool IsPracticeRoom { get; set; }
		/// <summary>
		/// Setting this rebuilds the card info provider. The card query methods below need it set
		/// to a non-null value first.
		/// </summary>
		public IMatchSettings MatchSettings {
			get { return m_matchSettings; }
			set {
				m_matchSettings = value;
				if (m_matchSettings != null) {
					m_cardInfoProvider = m_matchSettings.CreateCardInfoGetter();
				} else {
					m_cardInfoProvider = null;
				}
			}
		}

		private LoadOperation m_loadOperation;
		private GameObject m_roomSystemObjects;
		private GameObject m_mapSystemObjects;
		[HeaderAttribute("In seconds how long before writing status when idling")]
		public float StatusUpdateTimeout = 600.0f;

		private string m_loadedMap;
		private List<AIPlayer> m_aiPlayers = new List<AIPlayer>();
		private IMatchSettings m_matchSettings;
		private bool m_isLoaded;
		private ICardInfoProvider m_cardInfoProvider;
		private Faction m_oldArenaFaction;
		private string m_oldArenaScene;
		private string m_oldMapScene;
		private TransitionMaskFX m_transitionFX;
		private bool m_resetBufferNextFrame;
		private float m_statusUpdateTimer;

		/// <summary>
		/// Reads false and ignores writes when no instance is active.
		/// </summary>
		public static bool IsLoaded {
			get { return Instance != null && Instance.m_isLoaded; }
			set { if (Instance != null) Instance.m_isLoaded = value; }
		}

		public void OnEnteredRoom() {
			Room.Joined = true;
			Player.LocalPlayer.OnEnterRoom();
		}

		public void SpawnAIPlayer(bool restarting) {
			// Unity's random state is reseeded from the clock (truncated to int) before a mask is
			// picked.
			UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
			int maskIndex = MaskList.GetRandomMask();
			// The mask index and the local profile's divinity points, level and name are sent as
			// instantiation data alongside the fixed string.
			GameObject aiObject = PhotonNetwork.Instantiate(AIPlayerPrefab.name, Vector3.zero, Quaternion.identity, 0, new object[] { "__IAMTHEAIGOD__", maskIndex, PlayerProfile.CurrentPlayer.DivinityPoints, PlayerProfile.CurrentPlayer.Level, PlayerProfile.CurrentPlayer.Name } );
			DontDestroyOnLoad( aiObject );
			AIPlayer ai = aiObject.GetComponent<AIPlayer>();
			if (ai == null) {
				throw new Exception( "_spawnAiPlayer called with prefab that doesn't have an AIPlayer at top level" );
			}

			ai.OnEnterRoom();
			MatchSettings.SetupAI( ai );

			m_aiPlayers.Add( ai );
			// A bot spawned during a restart is told to play at once instead of waiting.
			if (restarting) {
				ai.OnDecidedToPlay();
			}
		}

		/// <summary>
		/// True from the start of any load sequence until its DoneLoading stage has been processed.
		/// </summary>
		public bool IsLoading() {
			return m_loadOperation != null;
		}

		[Sirenix.OdinInspector.ButtonAttribute]
		public void SimulateNetworkError() {
			Player.LocalPlayer.ForceQuit();
		}

		public void QuitToMainMenu() {
			Player.LocalPlayer.DisableControllerLogic();
			SingletonBehaviour<RaycasterManager>.Instance.DisableGraphicRaycasters();
			HUDController.Instance.Hide();
			// A force quit is only issued when the game is paused with an AI player present.
			if (GameManager.Instance != null && GameManager.Instance.Paused && GameManager.Instance.AIPlayerPresent) {
				Player.LocalPlayer.ForceQuit();
			}
			DestroyAllAI();
			if (GameManager.Instance != null) {
				GameManager.Instance.Disabled = true;
			}
			TheTrialsController.DestroyMenu();
			// Teardown happens in _onUnloadComplete, which runs only after the fade-out and unload
			// stages have finished.
			LoadToRealm(_onUnloadComplete);
		}
		
		public void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
			// Only the master client reports joining players to NetManager.
			if (PhotonNetwork.isMasterClient) {
				NetManager.Instance.OnPlayerJoined(newPlayer);
			}
		}

		public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		}

		public override void OnConnectionFail(DisconnectCause cause) {
			ErrorState.SetTitle(I2.Loc.LocalizationManager.GetTranslation("MNU_DisconnectedFromServer"));
			ErrorState.SetMessage(I2.Loc.LocalizationManager.GetTranslation("MNU_DisconnectMessage") + "\n\n" + cause.ToString());
			// LogError is cleared again when ErrorState is entered.
			ErrorState.LogError = true;
		}

		public override void OnDisconnectedFromPhoton() {
			if (GameManager.Instance != null && Player.LocalPlayer.God != null) {
				GameManager.Instance.OnGodLeftRoom( Player.LocalPlayer.God );
			}
			Player.LocalPlayer.ForceQuit();
			// The fade-in is started here before QuitToMainMenu begins its own fade-out sequence.
			BootstrapMainUI.Instance.CameraRig.FadeIn( 0.5f );
			QuitToMainMenu();
		}

		public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
			ErrorState.SetTitle( I2.Loc.LocalizationManager.GetTranslation("MNU_NetworkError") );
			ErrorState.SetMessage( I2.Loc.LocalizationManager.GetTranslation("MNU_UnableToConnectToServer") );
		}

		protected virtual void _onRealmFadedOut() {
			// Clean up any open pages
			MainUI.Instance.PaperScroll.ClearPages();
		}

		protected virtual void _onLoadComplete() {
			IsLoaded = true;
			
			// A room that was already joined resumes the paused Photon message queue and schedules
			// a net buffer reset for the next update. It is then marked entered directly.
			if (AlreadyJoinedRoom) {
				PhotonNetwork.isMessageQueueRunning = true;
				m_resetBufferNextFrame = true;

				OnEnteredRoom();
				SwitchState( QuickJoinRoomState );
				return;
			}
			
			SwitchState( RoomExists ? JoinRoomState : CreateRoomState );
		}

		protected override void _onEnterState() {
			Debug.Log("TINTO: Entering active room state");
			// Instance is cleared only in _onUnloadComplete, so entering again before a quit has
			// finished throws.
			if (Instance != null) {
				throw new Exception( "There can be only one ActiveRoomState at a time" );
			}
			Instance = this;

			LoadFromRealm(_onLoadComplete, _onRealmFadedOut);
			Telemetry.Instance.DispatchEvents();

			// Multiplayer arena mode, join arena chat channel
			if (MatchSettings is VersusMatchSettings && !BootstrapMainUI.Instance.isVRMode ) {
				ChatController.Instance.ArenaJoined(Room.Name);
			}
		}

		public void LoadFromRealm(Action onDone, Action onFadedOut) {
			_updateStatus();
			// Players are muted before the fade and unmuted after the system objects are loaded.
			// This sequence has no fade-in stage, and the realm scene is unloaded only once the
			// screen is dark.
			m_loadOperation = new LoadOperation( onDone, onFadedOut, new LoadingStage[] {
				LoadingStage.ReadyToLoad,
				LoadingStage.MutePlayers,
				LoadingStage.FadeOut,
				LoadingStage.FadingOut,
				LoadingStage.UnloadRealmScene,
				LoadingStage.LoadArenaScene,
				LoadingStage.LoadRoomSystemObjects,
				LoadingStage.LoadMapScene,
				LoadingStage.LoadMapSystemObjects,
				LoadingStage.UnmutePlayers,
				LoadingStage.DoneLoading
			} );
		}

		public void LoadNewArena(Faction faction, Action onDone) {
			// Room.Map must be set first because the LoadArenaScene and LoadMapScene stages read
			// it. Room system objects are kept.
			Room.Map = faction;
			_updateStatus();
			m_loadOperation = new LoadOperation( onDone, null, new LoadingStage[] {
				LoadingStage.ReadyToLoad,
				LoadingStage.MutePlayers,
				LoadingStage.FadeOut,
				LoadingStage.FadingOut,
				LoadingStage.UnloadOldRoomScene,
				LoadingStage.UnloadOldMapScene,
				LoadingStage.LoadArenaScene,
				LoadingStage.LoadMapScene,
				LoadingStage.LoadMapSystemObjects,
				LoadingStage.FadeIn,
				LoadingStage.FadingIn,
				LoadingStage.UnmutePlayers,
				LoadingStage.DoneLoading
			} );
		}

		void _updateStatus() {
			m_statusUpdateTimer = 0.0f;
			// No friend status is sent while in the unit viewer; the timer is still reset.
			if (! UnitViewerState.InUnitViewer) {
				FriendsManager.Instance.SetStatus( _getStatus(), Room.Name, Room.Map, Room.StatVersion, _onSetInArenaStatusSuccess, _onSetInArenaStatusError );
			}
		}

		void _onSetInArenaStatusSuccess() {
		}

		void _onSetInArenaStatusError() {
			// Each failure immediately sends the same status again, with no limit on retries.
			FriendsManager.Instance.SetStatus( _getStatus(), Room.Name, Room.Map, Room.StatVersion, _onSetInArenaStatusSuccess, _onSetInArenaStatusError );
		}

		public void LoadToRealm(Action onDone) {
			// This sequence only fades out and unloads. Its done callback is responsible for what
			// comes next.
			m_loadOperation = new LoadOperation(onDone, null, new LoadingStage[] {
				LoadingStage.ReadyToLoad,
				LoadingStage.MutePlayers,
				LoadingStage.FadeOut,
				LoadingStage.FadingOut,
				LoadingStage.UnloadOldRoomScene,
				LoadingStage.UnloadOldMapScene,
				LoadingStage.DoneLoading
			} );
		}

		protected override void _onUpdateState(float delta) {
			// The buffer reset requested by _onLoadComplete runs one update later.
			if (m_resetBufferNextFrame) {
				NetManager.Instance.ResetNetBuffer();
				m_resetBufferNextFrame = false;
			}
			_updateLoading();
			m_statusUpdateTimer += Time.deltaTime;
			// _updateStatus resets the timer, so with the default 600 the status is refreshed
			// about every ten minutes while in the room.
			if (m_statusUpdateTimer > StatusUpdateTimeout) {
				_updateStatus();
			}
		}

		protected override void _onExitState() {
			Debug.Log("TINTO: Exiting active room state");

			// Flush telemetry
			NetManager.Instance.Telemetry.Commit();
			// Once committed, the telemetry is replaced with a NullTelemetry.
			NetManager.Instance.Telemetry = new NullTelemetry();

			// If the user is leaving a multiplayer room for single player still need to unsub to chat
			if (MatchSettings is VersusMatchSettings && !BootstrapMainUI.Instance.isVRMode ) {
				ChatController.Instance.ArenaLeft(Room.Name);
			}
		}

		void _onUnloadComplete () {
			Room.Gods.Clear();
			DestroyImmediate(m_roomSystemObjects);
			DestroyImmediate(m_mapSystemObjects);
			// after the room's own entities (NetworkManager) have removed themselves as they were destroyed
			NetManager.Instance.RemoveAllEntities();
			// LeaveRoom is called only in offline mode or while Photon reports a current room.
			if (PhotonNetwork.offlineMode || PhotonNetwork.room != null) {
				PhotonNetwork.LeaveRoom();
			}
			// Instance is cleared before switching away, so a later entry into this state does not
			// throw.
			Instance = null;
			Telemetry.Instance.DispatchEvents();
			ParentState.SwitchState(InRealmState);
		}

		public void DestroyAllAI() {
			for (int i = 0; i < m_aiPlayers.Count; ++i) {
				AIPlayer p = m_aiPlayers[i];
				// Unity's bool conversion skips bots whose objects were already destroyed.
				if (p) {
					Destroy(p.gameObject);
				}
			}
		}

		private void _updateLoading() {
			if (m_loadOperation == null) {
				return;
			}

			// Example: LoadFromRealm handles ReadyToLoad, MutePlayers and FadeOut on three
			// updates. It then sits in FadingOut until the camera rig is done fading, and
			// continues one stage per update.
			LoadingStage stage = m_loadOperation.LoadingStage;
			switch (stage) {
				case LoadingStage.ReadyToLoad:
					m_loadOperation.Advance();
					break;
				case LoadingStage.FadeOut:
					BootstrapMainUI.Instance.CameraRig.FadeOut(DefaultFadeDuration);
					m_loadOperation.Advance();
					break;
				case LoadingStage.FadingOut:
					if (BootstrapMainUI.Instance.CameraRig.IsDoneFading()) {

						LocalSettings.SaveSettings();

						m_loadOperation.Advance();
					}
					break;
				case LoadingStage.TransitionOut: {
					Player.LocalPlayer.DisableControllerLogic();
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.UnloadRealmScene: {
					if (!UnitViewerState.InUnitViewer) {
						// The realm is the arena scene registered for Faction.Invalid.
						SceneManager.UnloadSceneAsync(FactionInfoList.GetFactionInfoForFaction(Faction.Invalid).SceneData.ArenaScene);
					}
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.UnloadOldRoomScene: {
					// If there was an arena scene loaded before, unload that
					if (m_oldArenaScene != null) {
						SceneManager.UnloadSceneAsync( m_oldArenaScene );
						// Clearing the name keeps a later UnloadOldRoomScene from unloading it
						// twice.
						m_oldArenaScene = null;
					}

					// Destroy any AI Players in the room
					AIPlayer[] aiPlayers = FindObjectsOfType<AIPlayer>();
					foreach (AIPlayer p in aiPlayers) {
						Destroy( p.gameObject );
					}

					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.UnloadOldMapScene: {
					Destroy( m_mapSystemObjects );
					m_mapSystemObjects = null;

					// If there was an map scene loaded before, unload that
					if (m_oldMapScene != null) {
						SceneManager.UnloadSceneAsync( m_oldMapScene );
					}

					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.LoadArenaScene: {
					SceneData sceneData = FactionInfoList.GetFactionInfoForFaction(Room.Map).SceneData;

					// Fade and load arena
					RoomScene = sceneData.ArenaScene.SceneName;
					// The scene recorded here is the one UnloadOldRoomScene unloads on the next
					// arena change.
					m_oldArenaFaction = Room.Map;
					m_oldArenaScene = RoomScene;
					sceneData.LoadArena();
					StaticNavMesh.Instance.SetMapFaction( Room.Map );
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.LoadMapScene: {
					Faction faction = Room.Map;
					SceneData mapSceneData = FactionInfoList.GetFactionInfoForFaction( faction ).SceneData;
					m_loadedMap = mapSceneData.MapScene;
					m_oldMapScene = m_loadedMap;
					mapSceneData.LoadMap();
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.LoadRoomSystemObjects: {
					GameObject go = Instantiate( RoomSystemsPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity );
					DontDestroyOnLoad( go );
					m_roomSystemObjects = go;
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.LoadMapSystemObjects: {
					GameObject go = Instantiate( MapSystemsPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity );
					DontDestroyOnLoad( go );
					m_mapSystemObjects = go;
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.FadeIn: {
					BootstrapMainUI.Instance.CameraRig.FadeIn(DefaultFadeDuration);
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.FadingIn: {
					if (BootstrapMainUI.Instance.CameraRig.IsDoneFading()) {
						m_loadOperation.Advance();
					}
					break;
				}
				case LoadingStage.TransitionIn: {
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.DoneLoading: {
					m_loadOperation.Advance();
					// The done callback runs inside Advance before this assignment, so a load
					// started from that callback would be dropped here.
					m_loadOperation = null;
					break;
				}
				case LoadingStage.MutePlayers: {
					_deafenPlayers(true);
					m_loadOperation.Advance();
					break;
				}
				case LoadingStage.UnmutePlayers: {
					_deafenPlayers(false);
					m_loadOperation.Advance();
					break;
				}
				// Stages without a case here are never advanced, so a sequence containing one
				// stops at it.
				default: {
					break;
				}
			}
		}

		private void _deafenPlayers(bool deafen) {
			for (int i = 0; i < Room.Gods.Count; ++i) {
				God god = Room.Gods[i];
				// Gods that are destroyed or have no voice source are skipped. Unmuting sets the
				// volume to 1, not to any earlier value.
				if (god && god.VoiceSource) {
					god.VoiceSource.volume = deafen ? 0.0f : 1.0f;
				}
			}
		}

		private FriendStatus.eStatus _getStatus() {
			// Stays Offline when MatchSettings is null or is none of the three known types.
			FriendStatus.eStatus status = FriendStatus.eStatus.Offline;
			if (MatchSettings is PracticeMatchSettings) {
				status = FriendStatus.eStatus.InSinglePlayerPractice;
			} else if (MatchSettings is TheTrialsMatchSettings) {
				status = FriendStatus.eStatus.InTrials;
			} else if (MatchSettings is VersusMatchSettings) {
				status = FriendStatus.eStatus.InArena;
			}

			return status;
		}

		private enum LoadingStage {
			ReadyToLoad,
			FadeOut,
			FadingOut,
			TransitionIn,
			TransitioningIn,
			UnloadRealmScene,
			UnloadOldRoomScene,
			UnloadOldMapScene,
			LoadArenaScene,
			LoadRoomSystemObjects,
			LoadMapScene,
			LoadMapSystemObjects,
			FadeIn,
			FadingIn,
			TransitionOut,
			TransitioningOut,
			DoneLoading,
			MutePlayers,
			UnmutePlayers
		}

		/// <summary>
		/// Walks an ordered stage array. The owner calls Advance once the current stage's work is
		/// done.
		/// </summary>
		private class LoadOperation {
			public LoadingStage LoadingStage {
				get { return m_loadingStage; }
				private set {
					RALRENORDebug.Trace("LoadingStage:" + value);
					m_loadingStage = value;
				}
			}

			public LoadOperation(Action onDone, Action onFadeOut, LoadingStage[] stages) {
				if (stages == null || stages.Length == 0) {
					throw new Exception( "Load Operation has invalid load stages supplied to it" );
				}
				m_stages = stages;
				m_stageIndex = 0;
				m_onDoneCallback = onDone;
				m_onFadeOutCallback = onFadeOut;
				LoadingStage = m_stages[0];
			}

			private LoadingStage m_loadingStage;
			private LoadingStage[] m_stages;
			private int m_stageIndex;
			private Action m_onDoneCallback;
			private Action m_onFadeOutCallback;

			public void Advance() {
				// Once fading out has finished, fire off the fade out callback
				if (m_stages[m_stageIndex] == LoadingStage.FadingOut && m_onFadeOutCallback != null) {
					m_onFadeOutCallback();
				}

				m_stageIndex++;
				// Example: with 7 stages, the seventh Advance makes the index 7, which equals the
				// length, so onDone runs and LoadingStage stays on the last stage.
				if (m_stageIndex == m_stages.Length) {
					if (m_onDoneCallback != null) {
						m_onDoneCallback();
					}
				} else {
					LoadingStage = m_stages[m_stageIndex];
				}
			}

			
		}

		
		public void OnTransitionOutComplete() {
			// The handler is removed before the load is advanced, so it runs once per
			// subscription.
			m_transitionFX.OnTransitionComplete -= OnTransitionOutComplete;
			m_loadOperation.Advance();
		}

		public void OnTransitionInComplete() {
			m_transitionFX.OnTransitionComplete -= OnTransitionInComplete;
			Destroy(m_transitionFX.gameObject);
			m_transitionFX = null;

			Player.LocalPlayer.EnabledControllerLogic();
			SingletonBehaviour<RaycasterManager>.Instance.EnableGraphicRaycasters();
			m_loadOperation.Advance();
		}

		public float GetSpawnCost(ChooserWidgetElementData card, bool isAI) {
			return GetSpawnCost(card.CardName, isAI);
		}

		public float GetSpawnCost(CardName card, bool isAI) {
			// m_cardInfoProvider is built by the MatchSettings setter and is null while
			// MatchSettings is null.
			return m_cardInfoProvider.GetSpawnCost(card, isAI);
		}

		public int GetMaxPopulation(ChooserWidgetElementData card, bool isAI) {
			return GetMaxPopulation(card.CardName, isAI);
		}

		public int GetMaxPopulation(CardName card, bool isAI) {
			return m_cardInfoProvider.GetMaxPopulation(card, isAI);
		}

		public int GetHealthDelta(CardName card, bool isAI) {
			return m_cardInfoProvider.GetHealthDelta(card, isAI);
		}

		public float GetWeightMult(CardName card) {
			return m_cardInfoProvider.GetWeightMult(card);
		}
		
		public void OnDrawGizmos() {
			// Gizmos are only forwarded once match settings and their game mode instance exist.
			if (MatchSettings != null && MatchSettings.GameModeInstance != null) {
				MatchSettings.GameModeInstance.OnDrawGizmos();
			}
		}
	}

}
