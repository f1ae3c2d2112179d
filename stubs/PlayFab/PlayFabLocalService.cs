// Stand-in for the PlayFab service itself: the title's players, their data, statistics, friends and events,
// kept in this process. PlayFabClientAPI reads and writes it; nothing is canned: what was written is what is
// read back. Reset(), ResetStatistic() and SetWeeklyReset() are drivers for the start and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabLocalService
    {
        internal sealed class Player
        {
            public string Id;
            public string CustomId;
            public string SteamId;
            public string Username;
            public string Email;
            public string Password;
            public string DisplayName;
            public DateTime Created;
            public DateTime? LastLogin;
            public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public uint DataVersion;
            // The friends list: each friend's PlayFab id and the tags on the entry (the cloud scripts' invite states).
            public readonly Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
        }

        internal sealed class StatisticEntry
        {
            public int Value;
            public long Order;
        }

        internal sealed class Statistic
        {
            // A statistic that resets weekly starts a new version each Monday 00:00 UTC (NextReset).
            public bool Weekly;
            public DateTime NextReset;
            public int CurrentVersion;
            public readonly List<Dictionary<string, StatisticEntry>> Versions = new List<Dictionary<string, StatisticEntry>> { new Dictionary<string, StatisticEntry>() };
        }

        public sealed class PlayerEvent
        {
            public string EventId;
            public string PlayFabId;
            public string EventName;
            public Dictionary<string, object> Body;
            public DateTime Timestamp;
        }

        private static readonly Dictionary<string, Player> s_players = new Dictionary<string, Player>();
        private static readonly Dictionary<string, Statistic> s_statistics = new Dictionary<string, Statistic>();
        private static readonly List<PlayerEvent> s_events = new List<PlayerEvent>();
        private static long s_order;

        // The events written by WritePlayerEvent, oldest first.
        public static IList<PlayerEvent> WrittenEvents
        {
            get { return s_events.AsReadOnly(); }
        }

        // Forgets every player, statistic and event, and signs the client out.
        public static void Reset()
        {
            s_players.Clear();
            s_statistics.Clear();
            s_events.Clear();
            PlayFabClientAPI.ForgetAllCredentials();
        }

        // Starts a new version of a statistic (what a scheduled leaderboard reset does); the old versions stay readable.
        public static void ResetStatistic(string statisticName)
        {
            Statistic statistic = GetOrCreateStatistic(statisticName);
            statistic.Versions.Add(new Dictionary<string, StatisticEntry>());
            statistic.CurrentVersion = statistic.Versions.Count - 1;
        }

        internal static Player FindById(string playFabId)
        {
            Player player;
            if (playFabId != null && s_players.TryGetValue(playFabId, out player))
            {
                return player;
            }
            return null;
        }

        internal static Player FindBy(Func<Player, bool> predicate)
        {
            return s_players.Values.FirstOrDefault(predicate);
        }

        // A PlayFab id: 16 upper-case hex digits derived from what identifies the account.
        internal static Player CreatePlayer(string identity)
        {
            string id;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(identity));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; sb.Length < 16; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                id = sb.ToString();
            }
            while (s_players.ContainsKey(id))
            {
                id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            }
            Player player = new Player { Id = id, Created = DateTime.UtcNow };
            s_players[id] = player;
            return player;
        }

        // Driver: the title's settings for a statistic: it resets every week, Monday 00:00 UTC.
        public static void SetWeeklyReset(string statisticName)
        {
            Statistic statistic = GetOrCreateStatistic(statisticName);
            statistic.Weekly = true;
            statistic.NextReset = _nextMonday(DateTime.UtcNow);
        }

        private static DateTime _nextMonday(DateTime after)
        {
            DateTime day = after.Date.AddDays(1);
            while (day.DayOfWeek != DayOfWeek.Monday)
            {
                day = day.AddDays(1);
            }
            return DateTime.SpecifyKind(day, DateTimeKind.Utc);
        }

        // The statistic, rolled over to a new version when its weekly reset has passed.
        internal static Statistic FindStatistic(string name)
        {
            Statistic statistic;
            if (name != null && s_statistics.TryGetValue(name, out statistic))
            {
                if (statistic.Weekly && DateTime.UtcNow >= statistic.NextReset)
                {
                    statistic.NextReset = _nextMonday(DateTime.UtcNow);
                    ResetStatistic(name);
                }
                return statistic;
            }
            return null;
        }

        internal static Statistic GetOrCreateStatistic(string name)
        {
            Statistic statistic = FindStatistic(name);
            if (statistic == null)
            {
                statistic = new Statistic();
                s_statistics[name] = statistic;
            }
            return statistic;
        }

        internal static IEnumerable<KeyValuePair<string, Statistic>> AllStatistics
        {
            get { return s_statistics; }
        }

        internal static void SetStatistic(string name, string playFabId, int value)
        {
            Statistic statistic = GetOrCreateStatistic(name);
            Dictionary<string, StatisticEntry> entries = statistic.Versions[statistic.CurrentVersion];
            StatisticEntry entry;
            if (!entries.TryGetValue(playFabId, out entry))
            {
                entry = new StatisticEntry();
                entries[playFabId] = entry;
            }
            if (entry.Value != value || entry.Order == 0)
            {
                entry.Order = ++s_order;
            }
            entry.Value = value;
        }

        // The ranking of one version of a statistic: highest value first, earlier scores first on ties.
        internal static List<KeyValuePair<string, StatisticEntry>> Ranking(Statistic statistic, int version, Func<string, bool> filter)
        {
            return statistic.Versions[version]
                .Where(pair => filter == null || filter(pair.Key))
                .OrderByDescending(pair => pair.Value.Value)
                .ThenBy(pair => pair.Value.Order)
                .ToList();
        }

        internal static string RecordEvent(string playFabId, WriteClientPlayerEventRequest request)
        {
            PlayerEvent playerEvent = new PlayerEvent
            {
                EventId = Guid.NewGuid().ToString("N"),
                PlayFabId = playFabId,
                EventName = request.EventName,
                Body = request.Body != null ? new Dictionary<string, object>(request.Body) : new Dictionary<string, object>(),
                Timestamp = request.Timestamp ?? DateTime.UtcNow
            };
            s_events.Add(playerEvent);
            return playerEvent.EventId;
        }
    }
}
