// Stand-in for UnityEngine.Application and RuntimePlatform: a desktop player that is running (not the editor);
// paths are real folders, Quit asks the wantsToQuit handlers and then tells the frame loop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        private static string m_persistentDataPath;
        private static int m_targetFrameRate = -1;
        private static bool m_isQuitting;

        /// <summary>Asked in turn by Quit(); a handler that returns false cancels the quit.</summary>
        public static event Func<bool> wantsToQuit;

        /// <summary>Raised once the quit goes ahead.</summary>
        public static event Action quitting;

        public static event Action<bool> focusChanged;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isBatchMode
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool isConsolePlatform
        {
            get { return false; }
        }

        public static bool isFocused { get; private set; } = true;

        public static bool runInBackground { get; set; } = true;

        public static RuntimePlatform platform
        {
            get
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                {
                    return RuntimePlatform.OSXPlayer;
                }
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static string productName { get; set; } = "TheTowersGame";

        public static string companyName { get; set; } = "RALRENOR";

        public static string identifier
        {
            get { return "com." + companyName + "." + productName; }
        }

        public static string version { get; set; } = "1.0";

        public static string unityVersion
        {
            get { return "2019.4.0f1"; }
        }

        public static string buildGUID
        {
            get { return string.Empty; }
        }

        /// <summary>There is no network here.</summary>
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.NotReachable; }
        }

        public static int targetFrameRate
        {
            get { return m_targetFrameRate; }
            set { m_targetFrameRate = value; }
        }

        /// <summary>A folder under the user's home (as the Linux player uses), created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (m_persistentDataPath == null)
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (string.IsNullOrEmpty(home))
                    {
                        home = Path.GetTempPath();
                    }
                    m_persistentDataPath = Path.Combine(home, ".config", "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(m_persistentDataPath);
                return m_persistentDataPath;
            }
        }

        /// <summary>The folder beside the running program that stands for the player's data folder.</summary>
        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, productName + "_Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string absoluteURL
        {
            get { return string.Empty; }
        }

        /// <summary>No browser here: the URL is only remembered.</summary>
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
        }

        /// <summary>Asks every wantsToQuit handler; only if none returns false, raises quitting and asks the
        /// frame loop to stop. A caller that returned false may call Quit again later.</summary>
        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            if (m_isQuitting)
            {
                return;
            }

            Func<bool> handlers = wantsToQuit;
            if (handlers != null)
            {
                bool allow = true;
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    if (!((Func<bool>)handler)())
                    {
                        allow = false;
                    }
                }
                if (!allow)
                {
                    return;
                }
            }

            m_isQuitting = true;
            try
            {
                Action onQuitting = quitting;
                if (onQuitting != null)
                {
                    onQuitting();
                }
                PlayerPrefs.SaveIfChanged();
            }
            finally
            {
                m_isQuitting = false;
            }
            Engine.RequestQuit();
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return !string.IsNullOrEmpty(levelName);
        }

        public static bool CanStreamedLevelBeLoaded(int levelIndex)
        {
            return levelIndex >= 0;
        }

        // ---- driver methods (not Unity's): the start and the tests set what the platform would ----

        /// <summary>Points persistentDataPath at another folder (tests keep their files apart this way).</summary>
        public static void SetPersistentDataPath(string path)
        {
            m_persistentDataPath = path;
            PlayerPrefs.Reload();
        }

        /// <summary>Changes isFocused and raises focusChanged, as a window gaining or losing focus would.</summary>
        public static void SimulateFocus(bool focused)
        {
            if (isFocused == focused)
            {
                return;
            }
            isFocused = focused;
            Action<bool> handler = focusChanged;
            if (handler != null)
            {
                handler(focused);
            }
        }
    }
}
