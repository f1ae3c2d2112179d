/*
 * Loads the player's settings from LocalSettings.json into one shared instance, or builds defaults
 * from the current screen when the file can't be read or parsed. Loading attaches the shadow
 * presets, applies graphics at once or defers it until a VRTK setup loads, applies audio, and
 * rebuilds key bindings from the default table with saved keys laid over it. The static data
 * accessors all read that shared instance, so LoadSettings or SaveSettings must run before any of
 * them. SaveSettings writes the instance's serialized fields back to the same file.
 */
using System.IO;
using RSG;
using SSTP;
using UnityEngine;
using UnityEngine.Rendering;
using VRTK;

namespace RALRENOR {

    /// <summary>
    /// Saves and loads settings to disk.
    /// </summary>
	[System.Serializable]
	public class LocalSettings {

		/// <summary>
		/// Relative path, so it resolves against the process working directory.
		/// </summary>
		private const string LOCAL_SETTINGS_PATH = "LocalSettings.json";

		/// <summary>
		/// Null until LoadSettings or SaveSettings assigns it; every static accessor dereferences
		/// it, so reading one earlier throws NullReferenceException.
		/// </summary>
		private static LocalSettings m_instance;

		//Unity JSON
		[SerializeField]
		private GraphicsSettingsData m_graphicsSettingsData;
		[SerializeField]
		private AudioSettingsData m_audioSettingsData;
		[SerializeField]
		private HUDSettingsData m_HUDSettingsData;
		[SerializeField]
		private KeyMappingsData m_keymappingsData;
		[SerializeField]
		private ChatSettingsData m_chatSettingsData;

		/// <summary>
		/// Used to get and Set the graphics at runtime
		/// </summary>
		public static GraphicsSettingsData GraphicsData {
			get { return m_instance.m_graphicsSettingsData; }
		}

		/// <summary>
		/// Used to get and Set the audio at runtime
		/// </summary>
		public static AudioSettingsData AudioData {
			get { return m_instance.m_audioSettingsData; }
		}

        /// <summary>
		/// Used to get and Set the HUD at runtime
		/// </summary>
		public static HUDSettingsData HUDData {
			get { return m_instance.m_HUDSettingsData; }
		}

		/// <summary>
		/// Used to get and Set the keymappings at runtime
		/// </summary>
		public static KeyMappingsData KeyMappingData {
			get { return m_instance.m_keymappingsData; }
		}

        /// <summary>
		/// Used to get and Set the Chat Settings at runtime
		/// </summary>
		public static ChatSettingsData ChatData
        {
			get {
				return m_instance.m_chatSettingsData;
			}
		}

		/// <summary>
		/// Construct default settings
		/// These should be overwritten by loading in a prior save data
		/// </summary>
		private LocalSettings() {
			// Defaults take the live screen state; for example, a 1920x1080 full-screen window
			// gives resW 1920, resH 1080 and fullScrn true.
			m_graphicsSettingsData = new GraphicsSettingsData();
			m_graphicsSettingsData.resH = Screen.height;
			m_graphicsSettingsData.resW = Screen.width;
			m_graphicsSettingsData.fullScrn = Screen.fullScreen;

			m_audioSettingsData = new AudioSettingsData();
			m_HUDSettingsData = new HUDSettingsData();
			m_keymappingsData = new KeyMappingsData();
			m_chatSettingsData = new ChatSettingsData();
		}

		/// <summary>
		/// Does its work synchronously and returns an already-resolved promise, so callers chaining
		/// on it continue at once.
		/// </summary>
		public static IPromise<string> LoadSettings(ShadowPresets presetsData)
		{
            BootstrapMainUI main = BootstrapMainUI.Instance;

			RALRENORLog.Critical("LocalSettings.LoadSettings");
			Promise<string> promise = new Promise<string>();

			// Repeated calls skip loading entirely, so presets, graphics, audio and key merging
			// run at most once per process.
			if (!m_loaded) {
				try {
                    // A missing file raises FileNotFoundException and malformed JSON raises
                    // ArgumentException; both derive from SystemException and fall back to
                    // defaults.
                    m_instance = JsonUtility.FromJson<LocalSettings>(File.ReadAllText(LOCAL_SETTINGS_PATH));
				} catch (System.SystemException) {
					m_instance = new LocalSettings();
				}

				// Set before any ApplySettings call, including the deferred one in the VRTK
				// handler.
				m_instance.m_graphicsSettingsData.SetShadowPresetsResource(presetsData);

                // With no camera rig yet, graphics are applied later by _onVRTKSetupLoaded, which
                // unsubscribes itself after its first non-null setup.
                if (main.CameraRig == null)
                {
					//I need this to wait before it can load, this function is called on mainMenu level/.
					VRTK_SDKManager.instance.LoadedSetupChanged += _onVRTKSetupLoaded;
                }
                else
                {
                    m_instance.m_graphicsSettingsData.ApplySettings(main.isVRMode);
				}


                m_instance.m_audioSettingsData.ApplyAllSettings();

                // Runs after the saved bindings are in place, so they can be read before being
                // replaced.
                _mergeDefaultKeysWithSaved();

                m_loaded = true;
            }
            // Resolves with an empty string whether or not this call did the loading.
            promise.Resolve("");
            return promise;
        }

		/// <summary>
		/// Order matters: merging rebuilds KeyMappings in this order, and RevertKeysToDefault
		/// relies on index i here matching KeyMappings[i].
		/// </summary>
		static LocalSettings.DefaultKeyMap[] s_defaultKeys = new DefaultKeyMap[] {
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveForward,			"MNU_Controls_Move_Forward",			KeyCode.W),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveBackward,			"MNU_Controls_Move_Back",				KeyCode.S),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveLeft,				"MNU_Controls_Move_Left",				KeyCode.A),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveRight,				"MNU_Controls_Move_Right",				KeyCode.D),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveUp,				"MNU_Controls_Move_Up",					KeyCode.Space),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CamMoveDown,				"MNU_Controls_Move_Down",				KeyCode.LeftShift),

				new DefaultKeyMap(KeyMappingsData.KeySemantic.ViewMasksOrArenaScreen,	"MNU_Controls_RealmCam",				KeyCode.Tab),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CycleSelectionForward,	"MNU_Controls_TroopCycleForward",		KeyCode.F2),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.CycleSelectionBackward,	"MNU_Controls_TroopCycleBack",			KeyCode.F1),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.TowerToggle,				"MNU_Controls_TowerToggle",				KeyCode.T),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.PrevView,                 "MNU_Controls_StrongholdCam_Prev",      KeyCode.Q),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.NextView,                 "MNU_Controls_StrongholdCam_Next",      KeyCode.E),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.MinimapToggle,			"MNU_Controls_MapSize",					KeyCode.M),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.MinimapPosition,			"MNU_Controls_MapPosition",				KeyCode.N),
				

				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot1,					"MNU_Controls_QuickSelect_slot1",		KeyCode.Alpha1),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot2,					"MNU_Controls_QuickSelect_slot2",		KeyCode.Alpha2),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot3,					"MNU_Controls_QuickSelect_slot3",		KeyCode.Alpha3),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot4,					"MNU_Controls_QuickSelect_slot4",		KeyCode.Alpha4),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot5,					"MNU_Controls_QuickSelect_slot5",		KeyCode.Alpha5),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot6,					"MNU_Controls_QuickSelect_slot6",		KeyCode.Alpha6),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot7,					"MNU_Controls_QuickSelect_slot7",		KeyCode.Alpha7),
				new DefaultKeyMap(KeyMappingsData.KeySemantic.Slot8,					"MNU_Controls_QuickSelect_slot8",		KeyCode.Alpha8),
				
                new DefaultKeyMap(KeyMappingsData.KeySemantic.PushToTalk,               "MNU_PushToTalk",                       KeyCode.LeftControl),
        };
        private struct DefaultKeyMap {
			public KeyMappingsData.KeySemantic Semantic;
			public string LocalizeTerm;
			public KeyCode DefaultKey;

			public DefaultKeyMap(KeyMappingsData.KeySemantic semantic, string localizeTerm, KeyCode key) {
				Semantic = semantic;
				LocalizeTerm = localizeTerm;
				DefaultKey = key;
			}
        }

		private static bool m_loaded = false;

		//If we ever get new semantics, or new keybinds, we need to merge them with the ones we've saved.
		//This function checks all the default, and overrides with what we've saved
		private static void _mergeDefaultKeysWithSaved()
		{
            // The result has exactly one entry per default, in table order; saved semantics absent
            // from the table are dropped. For example, a save holding only CamMoveForward→UpArrow
            // yields forward on UpArrow and PushToTalk on LeftControl.
            System.Collections.Generic.List<KeyMappingsData.KeyMapping> keymaps = new System.Collections.Generic.List<KeyMappingsData.KeyMapping>();
			for (int i = 0; i < s_defaultKeys.Length; i++)
			{
				DefaultKeyMap p = s_defaultKeys[i];
				KeyCode? k = _getSavedKeybindForSemantic(p.Semantic);
                keymaps.Add(new KeyMappingsData.KeyMapping(p.Semantic, p.LocalizeTerm, k.HasValue ? k.Value : p.DefaultKey));
			}
			m_instance.m_keymappingsData.KeyMappings = keymaps.ToArray();
		}

		private static KeyCode? _getSavedKeybindForSemantic(KeyMappingsData.KeySemantic semantic)
		{
			// Null when nothing was loaded from disk, so every semantic takes its default key.
			if (m_instance.m_keymappingsData.KeyMappings == null)
			{
				return null;
			}
			// If the save lists a semantic twice, the first entry wins.
			for (int i = 0; i < m_instance.m_keymappingsData.KeyMappings.Length; i++)
			{
				if (m_instance.m_keymappingsData.KeyMappings[i].Semantic == semantic)
				{
					return m_instance.m_keymappingsData.KeyMappings[i].Key;
				}
			}
			return null;
		}

        /// <summary>
        /// Resets only the Key of each entry and does not save; it depends on the index alignment
        /// set up by _mergeDefaultKeysWithSaved, so it must run after LoadSettings.
        /// </summary>
        public static void RevertKeysToDefault()
		{
			for (int i = 0; i < s_defaultKeys.Length; i++)
			{
				DefaultKeyMap p = s_defaultKeys[i];
                m_instance.m_keymappingsData.KeyMappings[i].Key = p.DefaultKey;
            }
        }

		/// <summary>
		/// Called before any load, this writes screen-based defaults and overwrites whatever file
		/// already exists.
		/// </summary>
		public static void SaveSettings() {
			if (m_instance == null) {
				m_instance = new LocalSettings();
			}
			m_instance._saveSettings();
		}

		private void _saveSettings() {
			try {
                // JsonUtility serializes only the instance's serialized fields, so statics such as
                // m_loaded and the default table are not written; write errors are logged, not
                // rethrown.
                File.WriteAllText(LOCAL_SETTINGS_PATH, JsonUtility.ToJson(this));
			} catch (System.SystemException err) {
				RALRENORLog.Error(err.ToString());
			}
		}

		private static void _onVRTKSetupLoaded(VRTK_SDKManager sender, VRTK_SDKManager.LoadedSetupChangeEventArgs e) {
			// The event can fire with no current setup; the handler stays subscribed until a setup
			// is present, then applies graphics once.
			if (e.currentSetup != null) {
				m_instance.m_graphicsSettingsData.ApplySettings(BootstrapMainUI.Instance.isVRMode);
				VRTK_SDKManager.instance.LoadedSetupChanged -= _onVRTKSetupLoaded;
			}
		}
	}
}
