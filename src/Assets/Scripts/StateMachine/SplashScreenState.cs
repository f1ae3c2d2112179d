/*
 * Runs the startup splash screen. On entry it builds the splash UI on the 2D or 3D canvas, then
 * chains these steps as promises: authentication, a remote config and minimum version check, and
 * parallel loads of settings, profile and stats. Failures go to _retryOnError, which sets flags
 * that _onUpdateState polls so it can retry after RetryTimeOut; once the retry count reaches
 * NumberErrorRetries, the next attempt runs offline. After a successful load, and once the static
 * nav mesh is ready, a start press fades the camera out and switches to the intro cutscene for
 * first-time users or to StateToLoad otherwise. The splash object is destroyed when the next scene
 * loads.
 */
using UnityEngine;
using I2.Loc;
using Sirenix.Serialization;
using TMPro;
using System;
using Utilities;
using RSG;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Audio;
using RALRENOR.GameModes.Trials;
using RALRENOR.Pathfinding;
using RALRENOR.Util;
using UnityEngine.SceneManagement;

namespace RALRENOR.GameStates
{
	/// <summary>
	/// Serializable holder for a minimum required version string and a boolean flag.
	/// </summary>
	[Serializable]
	public class VersionInfo
	{
		public string MinVersionRequired;
		public bool Something;
	}

	public class SplashScreenState : GameState
	{
		public SystemObjectsInstantiator DelayedSystemObjects;
		public Color BackgroundColour = Color.black;
		public GameState StateToLoad;
        public GameState IntroCutsceneState;
        public int DistFromScroll = 25;
        public GameObject SplashScreenPrefab;

		public GameObject MainPaperScroll;
		public Canvas Main2DUICanvas;
		public Canvas Main3DUICanvas;
		public const string PLAYFAB_CONFIG_PC = "PlayfabConfig_PC";
        public const string PLAYFAB_CONFIG_PS4 = "PlayfabConfig_PS4";
        public const string PLAYFAB_CONFIG_VIVE = "PlayfabConfig_VIVE";
        public const string PLAYFAB_CONFIG_OCULUS = "PlayfabConfig_OCULUS";
        public GodLevels GodLevels;
		public TheTrialsData TheTrialsData;
		public AudioMixer PlayerVoiceMixer;
		public AnimationCurve PlayerVoiceCurve;
		public ShadowPresets ShadowPresetsData;

        public float ErrorTimeOut = 5f;
        public int NumberErrorRetries = 5;
        public float RetryTimeOut = 3f;

		/// <summary>
		/// Set once the fade-out starts; from then on _onUpdateState returns early, so another
		/// start press cannot trigger a second switch.
		/// </summary>
		bool m_loadingState = false;
		bool m_backgroundSet = false;
		bool m_readyToConnect = false;

		VRRig m_cameraController;
		GameObject m_splashScreen;

		TMP_Text m_txtContinue;
		TMP_Text m_txtVersion;
		TMP_Text m_txtMessageOfTheDay;

		/// <summary>
		/// Seconds since entry or since the last retry, compared against RetryTimeOut.
		/// </summary>
		float m_timer;
		bool m_loadingSuccess = false;
		int m_retryCount = 0;
		/// <summary>
		/// Set by _retryOnError when another attempt should run; _onUpdateState consumes it once
		/// m_timer passes RetryTimeOut.
		/// </summary>
		bool m_retryAuthentication = false;
		 
		/// <summary>
		/// Becomes true when m_retryCount reaches NumberErrorRetries, and is passed to
		/// authentication and the loads so the next pass works offline.
		/// </summary>
		bool m_forceOffline = false;

		/// <summary>
		/// Set when stats should come from local data: the game is forced offline, PlayFab is
		/// ignored, or _forceLocalStats was called, for example by a failed version check.
		/// </summary>
		bool m_useLocalStats = false;

		/// <summary>
		/// Seconds accumulated in _onUpdateState while not loading; after a successful load,
		/// passing ErrorTimeOut brings up the nav-mesh-not-ready message.
		/// </summary>
		float m_errorTimeOut;
		/// <summary>
		/// Localization term shown instead of the press-any-button prompt when
		/// PlayfabAuthenticator.ShowOfflineMessage is set.
		/// </summary>
		string m_offlineMessageToShow = "";

		protected override void _onEnterState()
		{
			m_timer = 0;

			// The instance is kept so OnSceneLoaded can destroy it once the next state's scene has
			// loaded.
			m_splashScreen = Instantiate(SplashScreenPrefab);

			// Outside VR, the 2D cursor is shown and the splash goes on the 2D canvas; in VR, a
			// blank cursor texture hides the pointer and the splash uses the 3D canvas.
			if (!BootstrapMainUI.Instance.isVRMode)
			{
				Cursor.SetCursor(BootstrapMainUI.Instance.Cursor2DTexture, Vector2.zero, CursorMode.Auto);
				m_splashScreen.ParentButKeepTransform(Main2DUICanvas.gameObject);
			}
			else
			{
				Cursor.SetCursor(BootstrapMainUI.Instance.BlankCursor2DTexture, Vector2.zero, CursorMode.Auto);
				m_splashScreen.ParentButKeepTransform(Main3DUICanvas.gameObject);
			}

			m_txtContinue = _findText(m_splashScreen.transform, "ErrorContinueText");
			m_txtContinue.enabled = false;

			m_txtVersion = _findText(m_splashScreen.transform, "VersionNumberText");
			// Shows the application version followed by the bootstrap GameVersion in parentheses,
			// e.g. 1.2.0(45).
			m_txtVersion.text = Application.version + "(" + BootstrapMainUI.Instance.GameVersion + ")";

			m_txtMessageOfTheDay = _findText(m_splashScreen.transform, "MessageOfTheDayText");

            _authenticateAndLoad();
		}

		/// <summary>
		/// Depth-first search under root for a child with the given name that carries a
		/// TextMeshProUGUI. A child with a matching name but no such component is skipped and not
		/// searched further, and null is returned when nothing matches.
		/// </summary>
		TextMeshProUGUI _findText(Transform root, string name)
		{
			for (int i = 0; i < root.childCount; i++)
			{
				Transform child = root.GetChild(i);
				if (child.name == name)
				{
					TextMeshProUGUI text = root.GetChild(i).GetComponent<TextMeshProUGUI>();
					if (text != null)
					{
						return text;
					}
				}
				else
				{
					TextMeshProUGUI text = _findText(child, name);
					if (text != null)
					{
						return text;
					}
				}
			}

			return null;
		}

		void _authenticateAndLoad()
		{
			// Playfab authentication, MUST occur before stats load.
			PlayfabAuthenticator playfabAuthenticator = new PlayfabAuthenticator();
			// The steps run in order: authenticate, check config and version, start the three
			// loads in parallel through ThenAll, then mark success. A rejection at any step skips
			// the rest and goes to _retryOnError.
			playfabAuthenticator.Authenticate(m_forceOffline).Then(r => _checkVersionInfo())
			.ThenAll(r => _loadAll())
			.Then(r => { _successfullLoad(); })
			.Catch(ex => _retryOnError(ex));
		}

		/// <summary>
		/// Resolves at once and switches to local stats when offline or when PlayFab is ignored.
		/// Otherwise it fetches title data, deserializes the config chosen by key, may force local
		/// stats for an outdated build, sets the message of the day, and resolves. A missing key, a
		/// PlayFab error or a thrown exception rejects the promise.
		/// </summary>
		IPromise<string> _checkVersionInfo()
		{
			RALRENORLog.Critical($"#Stats# _checkVersionInfo m_forceOffline:{m_forceOffline} IgnorePlayfab:{UserInfo.Current.IgnorePlayfab}");

			var promise = new Promise<string>();
			if (m_forceOffline || UserInfo.Current.IgnorePlayfab)
			{
				var message = "#Stats# Resolved, has been forced offline or ignored";
				RALRENORLog.Critical(message);
				promise.Resolve(message);
				m_useLocalStats = true;
			}
			else
			{
				try
				{
					PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), (result) =>
				   {
						// Uses the PC config key unless the user info supplies a custom key.
						string configKey = PLAYFAB_CONFIG_PC;						
						if (!UserInfo.Current.CustomConfigKey.IsNullOrEmpty())
						{
							configKey = UserInfo.Current.CustomConfigKey;
						}
					   // Pull config value from Key:Value store. (Configuring this corresponds to the PlayfabConfig class)
					   string jsonString;
						if (!result.Data.TryGetValue(configKey, out jsonString))
						{
							RALRENORLog.Critical("#Stats# config key not found:" + configKey);
							promise.Reject(new Exception("#Stats# config key not found:" + configKey));
							return;
						}
						PlayfabConfig.Create();
						JsonUtil.Deserialize(jsonString, ref PlayfabConfig.Config);

						bool useDevPlayFab = false;
						useDevPlayFab = UserInfo.Current.UseDevPlayFab;

						// The check is skipped when it is disabled or when the dev PlayFab is in
						// use.
						if(!UserInfo.Current.SkipMinVersionCheck && !useDevPlayFab)
						{			
							string versionRecieved = Application.version;							
							string[] splitConfigVersion = PlayfabConfig.Config.MinVersionForOnline.Split('.');
							string[] splitRecievedVersion = versionRecieved.Split('.');
							// Compares dotted versions part by part, treating missing parts as 0
							// and stopping at the first difference. For example, a minimum of 1.4
							// against app 1.3.9 gives 4 vs 3, so compare is 1; a minimum of 1.4
							// against 1.4.0 ends at 0 and passes.
							int compare = 0;
							for (int i = 0; i < Math.Max(splitConfigVersion.Length, splitRecievedVersion.Length) && compare == 0; i++)
							{
								int configInt = i < splitConfigVersion.Length ? Convert.ToInt32(splitConfigVersion[i]) : 0;
								int recievedInt = i < splitRecievedVersion.Length ? Convert.ToInt32(splitRecievedVersion[i]) : 0;
								compare = configInt.CompareTo(recievedInt);
							}
							// An outdated build still resolves; it only switches to local stats
							// and records MNU_ForceUpdate as the message to show.
							if(compare > 0)
							{
								_forceLocalStats("MNU_ForceUpdate");
							}
						}

						//Message of the day
						string messageOfTheDay = PlayfabConfig.Config.MessageOfTheDay;
						string messageDateTime = PlayfabConfig.Config.MODDateTime;
						m_txtMessageOfTheDay.SetLocTerm(messageOfTheDay);
						m_txtMessageOfTheDay.SetLocParam("DATE", messageDateTime);

						var message = "#Stats# Resolved, Version info has been fetched";
						RALRENORLog.Critical(message);
						promise.Resolve(message);
				   },
				   (error) =>
				   {
					   RALRENORLog.Critical($"#Stats# error.Error:{error.Error}");
					   // The error enum's integer value becomes the exception message, and
					   // _retryOnError parses that number back into a PlayFabErrorCode.
					   promise.Reject(new Exception(((int)error.Error).ToString()));
				   });
				}
				catch (Exception ex)
				{
					RALRENORLog.Critical("#Stats# exception:" + ex.Message);
					promise.Reject(ex);
				}
			}

			return promise;
		}

		IPromise<string>[] _loadAll()
		{
			// All three loads start together. Stats use local data when offline or when the
			// version check forced it, and they are also handed _forceLocalStats.
			return new IPromise<string>[] {LocalSettings.LoadSettings(ShadowPresetsData), PlayerProfile.LoadProfile(GodLevels, TheTrialsData, m_forceOffline), GoogleSheetDatabase.LoadStatsFromJson(m_forceOffline || m_useLocalStats, _forceLocalStats)};
		}

		/// <summary>
		/// Turns a failure into on-screen text and retry flags. A message that parses as a
		/// PlayFabErrorCode is a PlayFab error: AccountNotFound only shows the error and does not
		/// retry, while any other code counts a retry. A message that does not parse, such as a
		/// missing config key, lands in the catch: MergeError shows an update message and stops
		/// retrying, and any other exception counts a retry.
		/// </summary>
		void _retryOnError(Exception ex)
		{
			// Merge Error is not an error state for the player, but rather a need to update!  
			try
			{ 
				PlayFabErrorCode errorCode = (PlayFabErrorCode)Enum.Parse(typeof(PlayFabErrorCode), ex.Message);
				if (errorCode == PlayFabErrorCode.AccountNotFound)
				{
					m_txtContinue.SetLocTerm("MNU_NetworkError", "Error", errorCode.ToString());
					m_txtContinue.enabled = true;
				}
				else
				{
					// This count is what lets _onUpdateState set m_forceOffline once it reaches
					// NumberErrorRetries.
					m_retryCount++;
					m_txtContinue.SetLocTerm("MNU_NetworkErrorWithRetries", "Error", errorCode.ToString(), "RetryCount", m_retryCount.ToString(), "NumRetries", NumberErrorRetries.ToString());
					m_txtContinue.enabled = true;
					m_retryAuthentication = true;
				}
			}
			catch (Exception e)
			{
				if (ex.Message == "MergeError")
				{
					m_txtContinue.text = LocalizationManager.GetTranslation("MNU_FutureMergeError");
					m_txtContinue.enabled = true;
					m_retryAuthentication = false;
                }
                else
                {
					m_retryCount++;
					m_txtContinue.SetLocTerm("MNU_NetworkErrorWithRetries", "Error", ex.ToString(), "RetryCount", m_retryCount.ToString(), "NumRetries", NumberErrorRetries.ToString());
					m_txtContinue.enabled = true;
					m_retryAuthentication = true;
                }
			}
		}

		void _successfullLoad()
		{
			// Runs only after every load has resolved, so the audio settings have already been
			// loaded.
			LocalSettings.AudioData.SetAudioMixer(PlayerVoiceMixer, PlayerVoiceCurve);
			// Clears retry state so that _onUpdateState stops retrying and moves on to waiting for
			// the nav mesh and a start press.
			m_retryAuthentication = false;
            m_retryCount = 0;
            m_loadingSuccess = true;
			Debug.Log($"#STARTUP#{__FUNCTION_._} authentication was all successful");
		}

		protected override void _onUpdateState(float delta)
		{
			// On the first update only, the delayed system objects are instantiated.
			if (!m_readyToConnect)
			{
				DelayedSystemObjects.InstantiateSystemObjects();
				m_readyToConnect = true;
			}
			// Camera.main may not exist yet, so the solid background is applied on the first frame
			// that finds a main camera.
			if (Camera.main != null && !m_backgroundSet)
			{
				Camera.main.backgroundColor = BackgroundColour;
				Camera.main.clearFlags = CameraClearFlags.SolidColor;
				m_backgroundSet = true;
			}

			if (m_loadingState)
			{
				return;
			}

			m_timer += delta;
			m_errorTimeOut += delta;

			// m_timer is reset only when a retry fires, so a failure that arrives after
			// RetryTimeOut has already passed retries on the next frame. With the defaults, the
			// fifth counted failure makes m_retryCount 5, so the following attempt runs with
			// m_forceOffline set.
			if (m_timer > RetryTimeOut && m_retryAuthentication)
			{
				m_timer = 0;
				m_retryAuthentication = false;
				if (m_retryCount >= NumberErrorRetries)
				{
					m_forceOffline = true;
				}
				_authenticateAndLoad();
			}

			// If the nav mesh is still missing or not ready ErrorTimeOut seconds in, a reboot
			// message is shown, and it is set again each frame until the mesh is ready.
			if(m_errorTimeOut > ErrorTimeOut && m_loadingSuccess)
			{
                if (!RALRENOR.Pathfinding.StaticNavMesh.Instance || !RALRENOR.Pathfinding.StaticNavMesh.Instance.Ready)
                {
					Debug.Log($"#STARTUP#{__FUNCTION_._} waited X seconds and navmesh is still not ready but we are all authenticaed, showing message to reboot");
					m_txtContinue.text = LocalizationManager.GetTranslation("MNU_NavMeshNotReady");
					m_txtContinue.enabled = true;
				}
            }

			// Nothing below runs until the static nav mesh exists and is ready, so the start
			// prompt waits for it.
			if(RALRENOR.Pathfinding.StaticNavMesh.Instance == null || !RALRENOR.Pathfinding.StaticNavMesh.Instance.Ready)
            {
				return;
            }

			if(m_cameraController == null)
            {
				m_cameraController = FindObjectOfType<VRRig>();
            }

			if (m_loadingSuccess)
			{
				// When an offline message was requested, its term replaces the press-any-button
				// prompt.
				if (PlayfabAuthenticator.ShowOfflineMessage)
				{
					m_txtContinue.SetLocTerm(m_offlineMessageToShow);
				}
				else
				{
					m_txtContinue.text = LocalizationManager.GetTranslation("MNU_PressAnyButton");
				}
				m_txtContinue.enabled = true;
				// A start press is accepted only once a VRRig has been found.
				if (m_cameraController && m_cameraController.VRControls.IsStartPressed())
				{
					_switchState();
				}
			}
		}

		/// <summary>
		/// Setting m_loadingState freezes _onUpdateState so the switch happens only once; the state
		/// change itself waits for the fade to complete.
		/// </summary>
		void _switchState()
		{
			BootstrapMainUI.Instance.CameraRig.FadeOut(.5f);
			m_cameraController.Fader.OnFadeComplete += _fadeComplete;
			m_loadingState = true;
		}

		void _fadeComplete()
		{
			// Unsubscribes first so that a later fade does not switch states again.
			m_cameraController.Fader.OnFadeComplete -= _fadeComplete;
			if (BootstrapMainUI.Instance.isVRMode)
			{
				Transform t = MainPaperScroll.transform;
				// In VR, the camera is placed DistFromScroll units behind the scroll along its
				// forward axis, which is 25 units back by default.
				Vector3 pos = t.position + (t.forward * -DistFromScroll);
	            m_cameraController.VRControls.PositionCameraWithinTrackingSpace(pos);
			}
			// Subscribed before switching so the next scene load, such as the intro scene, removes
			// the splash.
			SceneManager.sceneLoaded += OnSceneLoaded;
            if (PlayerProfile.CurrentPlayer.FirstTimeUser)
            {
                ParentState.SwitchState(IntroCutsceneState);
            }
            else
            {
                ParentState.SwitchState(StateToLoad);
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // One-shot handler: it unsubscribes itself, destroys the splash UI and sets the camera
            // back to skybox clearing.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Destroy(m_splashScreen);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
        }

		/// <summary>
		/// Switches stats to local data and records the term to show. The offline message flag is
		/// raised only when PlayFab is not being ignored; when it is ignored, the normal prompt
		/// appears instead.
		/// </summary>
		void _forceLocalStats(string locTerm)
        {
			if (!UserInfo.Current.IgnorePlayfab)
            {
				PlayfabAuthenticator.ShowOfflineMessage = true;
			}
			m_offlineMessageToShow = locTerm;
			m_useLocalStats = true;
        }
	}
}
