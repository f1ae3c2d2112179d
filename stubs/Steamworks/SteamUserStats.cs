// Stand-in for Steamworks.NET SteamUserStats: the user's stats and achievements, kept in this process.
// Steam's per-app configuration (default stat values, achievement names and descriptions) can be given by
// the start with DefineStat/DefineAchievement; any other name reads as a stat or achievement at zero.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private sealed class AchievementDefinition
        {
            public string DisplayName = "";
            public string Description = "";
            public bool Hidden;
        }

        private static readonly Dictionary<string, int> m_intStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> m_floatStats = new Dictionary<string, float>();
        private static readonly Dictionary<string, int> m_intDefaults = new Dictionary<string, int>();
        private static readonly HashSet<string> m_achieved = new HashSet<string>();
        private static readonly Dictionary<string, uint> m_unlockTimes = new Dictionary<string, uint>();
        private static readonly List<string> m_achievedSinceStore = new List<string>();
        private static readonly Dictionary<string, AchievementDefinition> m_definitions = new Dictionary<string, AchievementDefinition>();

        // Driver: a stat's default value, the value it has at first and after ResetAllStats.
        public static void DefineStat(string pchName, int defaultValue)
        {
            m_intDefaults[pchName] = defaultValue;
        }

        // Driver: an achievement's display attributes ("name", "desc", "hidden").
        public static void DefineAchievement(string pchName, string displayName, string description, bool hidden = false)
        {
            m_definitions[pchName] = new AchievementDefinition { DisplayName = displayName ?? "", Description = description ?? "", Hidden = hidden };
        }

        // The client started afresh (SteamAPI.RunClient): nothing defined, set or achieved.
        internal static void Clear()
        {
            ResetAllStats(true);
            m_intDefaults.Clear();
            m_definitions.Clear();
        }

        // Asks for the user's stats; UserStatsReceived_t follows on the next SteamAPI.RunCallbacks().
        public static bool RequestCurrentStats()
        {
            UserStatsReceived_t data = new UserStatsReceived_t();
            data.m_nGameID = _gameId();
            data.m_eResult = EResult.k_EResultOK;
            data.m_steamIDUser = SteamUser.GetSteamID();
            CallbackDispatcher.Enqueue(data);
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            if (pchName == null)
            {
                pData = 0;
                return false;
            }
            if (!m_intStats.TryGetValue(pchName, out pData))
            {
                m_intDefaults.TryGetValue(pchName, out pData);
            }
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null)
            {
                return false;
            }
            m_intStats[pchName] = nData;
            return true;
        }

        // Stores the stats; UserStatsStored_t and a UserAchievementStored_t for each achievement set since the
        // last store follow on the next SteamAPI.RunCallbacks().
        public static bool StoreStats()
        {
            ulong gameId = _gameId();
            UserStatsStored_t stored = new UserStatsStored_t();
            stored.m_nGameID = gameId;
            stored.m_eResult = EResult.k_EResultOK;
            CallbackDispatcher.Enqueue(stored);

            foreach (string name in m_achievedSinceStore)
            {
                UserAchievementStored_t achievement = new UserAchievementStored_t();
                achievement.m_nGameID = gameId;
                achievement.m_bGroupAchievement = false;
                achievement.m_rgchAchievementName = name;
                achievement.m_nCurProgress = 0;
                achievement.m_nMaxProgress = 0;
                CallbackDispatcher.Enqueue(achievement);
            }
            m_achievedSinceStore.Clear();
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            m_intStats.Clear();
            m_floatStats.Clear();
            if (bAchievementsToo)
            {
                m_achieved.Clear();
                m_unlockTimes.Clear();
                m_achievedSinceStore.Clear();
            }
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            if (pchName == null)
            {
                pbAchieved = false;
                return false;
            }
            pbAchieved = m_achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null)
            {
                return false;
            }
            if (m_achieved.Add(pchName))
            {
                m_unlockTimes[pchName] = SteamUtils.GetServerRealTime();
                m_achievedSinceStore.Add(pchName);
            }
            return true;
        }

        // "name", "desc" and "hidden" as Steam names them; empty for what is not defined.
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            AchievementDefinition definition;
            if (pchName == null || pchKey == null || !m_definitions.TryGetValue(pchName, out definition))
            {
                return "";
            }
            switch (pchKey)
            {
                case "name":
                    return definition.DisplayName;
                case "desc":
                    return definition.Description;
                case "hidden":
                    return definition.Hidden ? "1" : "0";
                default:
                    return "";
            }
        }

        private static ulong _gameId()
        {
            return (ulong)new CGameID(SteamUtils.GetAppID());
        }
    }
}
