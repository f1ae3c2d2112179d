// Stand-in for UnityEngine.Application and RuntimePlatform: a desktop player that is running (not the editor);
// paths are real folders, Quit asks the wantsToQuit handlers and then tells the frame loop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string m_persistentDataPath;
        private static int m_targetFrameRate = -1;
        private static bool m_isQuitting;

        /// <summary>Asked in turn by Quit(); a handler that returns false cancels the quit.</summary>
        public static event Func<bool> wantsToQuit;

        /// <summary>Raised once the quit goes ahead.</summary>
        public static event Action quitting;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool isFocused { get; private set; } = true;

        public static string productName { get; set; } = "TheTowersGame";

        public static string companyName { get; set; } = "RALRENOR";

        public static string version { get; set; } = "1.0";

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

        // ---- driver methods (not Unity's): the start and the tests set what the platform would ----

        /// <summary>Points persistentDataPath at another folder (tests keep their files apart this way).</summary>
        public static void SetPersistentDataPath(string path)
        {
            m_persistentDataPath = path;
            PlayerPrefs.Reload();
        }
    }
}
