using SSTP;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RALRENOR
{
	/// <summary>
	/// The app-wide root object, created with the first scene and kept for the whole run.
	/// It says whether the game runs in VR or on a flat screen, and holds the camera rig, the platform
	/// settings, the desktop cursor textures, the game and stat versions, the local player's friend
	/// presence and the lobby names.
	/// </summary>
	public class BootstrapMainUI : MonoBehaviour
	{
		public const string DEFAULT_PRACTICE_LOBBY_NAME = "PracticeLobby";
		private const string DEFAULT_LOBBY_NAME_PREFIX = "Lobby_";

		public static BootstrapMainUI Instance { get; private set; }

		/// <summary>
		/// The lobby that matchmaking and chat use; players of different game versions never meet.
		/// </summary>
		public static string DefaultLobbyName
		{
			get
			{
				string version = Instance != null ? Instance.GameVersion : Application.version;
				return DEFAULT_LOBBY_NAME_PREFIX + version;
			}
		}

		// True when the game runs on a headset; false runs the desktop (flat screen) mode.
		public bool isVRMode = false;

		public VRRig CameraRig;
		public PlatformSettings PlatformSettings;
		public EventSystem EventSystem;
		public Camera UICamera2D;

		// Desktop cursors
		public Texture2D Cursor2DTexture;
		public Texture2D BlankCursor2DTexture;
		public Texture2D TransparentCursor2DTexture;

		// Versions
		// The network version: only clients with the same one join the same rooms.
		public string GameVersion = "1.0";
		// The version of the stat tables this client was built with.
		public int StatVersionWithClient = 1;

		private bool m_noInput;

		public bool VRMode { get { return isVRMode; } }

		/// <summary>
		/// While set, UI input is blocked: the event system stops sending events and the pointers ignore input.
		/// </summary>
		public bool NoInput
		{
			get { return m_noInput; }
			set
			{
				m_noInput = value;
				if (EventSystem != null)
				{
					EventSystem.enabled = !value;
				}
			}
		}

		/// <summary>The local player's presence as shown to friends; null until it is first set.</summary>
		public FriendStatus FriendStatus { get; set; }

		private void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(gameObject);
				return;
			}

			Instance = this;
			DontDestroyOnLoad(gameObject);
			RALRENORDebug.Init();

			if (PlatformSettings == null)
			{
				PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
			}

			if (EventSystem == null)
			{
				EventSystem = FindObjectOfType<EventSystem>();
			}

			// Joining a friend's game: Steam starts the game with the connect string of the friend's presence.
			string[] args = System.Environment.GetCommandLineArgs();
			int joinGame = System.Array.IndexOf(args, "-joingame");
			if (joinGame >= 0 && joinGame + 1 < args.Length)
			{
				FriendStatus friendStatus = new FriendStatus();
				JsonUtil.Deserialize(args[joinGame + 1], ref friendStatus);
				FriendStatus = friendStatus;
			}
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
