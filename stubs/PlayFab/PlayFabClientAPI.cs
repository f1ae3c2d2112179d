// Stand-in for the PlayFab client SDK's PlayFabClientAPI: sign-in and the client calls the game makes,
// answered by the in-process service (PlayFabLocalService). As in the SDK, each call answers on a later
// frame through onSuccess or onError; calls that need a signed-in client throw PlayFabException when there
// is none, and sign-in calls throw when no title id is set. ExecuteCloudScript runs the title's cloud script
// (PlayFabCloudScript.cs). LoginWithSteam accepts only the tickets that the Steamworks stand-in's client issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.SharedModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        private const int k_DefaultMaxResults = 10;
        private const int k_MaxResultsLimit = 100;

        private static string s_loggedInPlayFabId;
        private static string s_sessionTicket;

        public static bool IsClientLoggedIn()
        {
            return !string.IsNullOrEmpty(s_sessionTicket);
        }

        public static void ForgetAllCredentials()
        {
            s_loggedInPlayFabId = null;
            s_sessionTicket = null;
        }

        // Sign-in

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireTitleId(request.TitleId);
            if (string.IsNullOrEmpty(request.CustomId))
            {
                _fail("LoginWithCustomID", _invalidParam("CustomId", "The CustomId field is required."), errorCallback, customData);
                return;
            }
            PlayFabLocalService.Player player = PlayFabLocalService.FindBy(p => p.CustomId == request.CustomId);
            bool created = false;
            if (player == null)
            {
                if (request.CreateAccount != true)
                {
                    _fail("LoginWithCustomID", _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                    return;
                }
                player = PlayFabLocalService.CreatePlayer("customid:" + request.CustomId);
                player.CustomId = request.CustomId;
                created = true;
            }
            _login("LoginWithCustomID", request, player, created, request.InfoRequestParameters, resultCallback, errorCallback, customData);
        }

        /// <summary>
        /// Every call in this stub ignores extraHeaders, whereas the SDK adds them as headers to
        /// the HTTP request it sends.
        /// </summary>
        public static void LoginWithSteam(LoginWithSteamRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireTitleId(request.TitleId);
            if (string.IsNullOrEmpty(request.SteamTicket))
            {
                _fail("LoginWithSteam", _invalidParam("SteamTicket", "The SteamTicket field is required."), errorCallback, customData);
                return;
            }
            // Steam vouches only for a ticket that its client issued (the Steamworks stand-in): any other is rejected.
            Steamworks.CSteamID steamId;
            if (!Steamworks.SteamUser.AuthenticateUserTicket(request.SteamTicket, out steamId))
            {
                _fail("LoginWithSteam", _error(PlayFabErrorCode.InvalidSteamTicket, "Steam API AuthenticateUserTicket error response: invalid ticket", 400), errorCallback, customData);
                return;
            }
            PlayFabLocalService.Player player = PlayFabLocalService.FindBy(p => p.SteamId == steamId.ToString());
            bool created = false;
            if (player == null)
            {
                if (request.CreateAccount != true)
                {
                    _fail("LoginWithSteam", _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                    return;
                }
                player = PlayFabLocalService.CreatePlayer("steam:" + steamId);
                player.SteamId = steamId.ToString();
                created = true;
            }
            _login("LoginWithSteam", request, player, created, null, resultCallback, errorCallback, customData);
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireTitleId(request.TitleId);
            if (string.IsNullOrEmpty(request.Email) || string.IsNullOrEmpty(request.Password))
            {
                _fail("LoginWithEmailAddress", _invalidParam(string.IsNullOrEmpty(request.Email) ? "Email" : "Password", "The field is required."), errorCallback, customData);
                return;
            }
            PlayFabLocalService.Player player = PlayFabLocalService.FindBy(p => string.Equals(p.Email, request.Email, StringComparison.OrdinalIgnoreCase));
            if (player == null)
            {
                _fail("LoginWithEmailAddress", _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                return;
            }
            if (player.Password != request.Password)
            {
                _fail("LoginWithEmailAddress", _error(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password", 401), errorCallback, customData);
                return;
            }
            _login("LoginWithEmailAddress", request, player, false, request.InfoRequestParameters, resultCallback, errorCallback, customData);
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireTitleId(request.TitleId);
            const string api = "RegisterPlayFabUser";
            if (string.IsNullOrEmpty(request.Username) || request.Username.Length < 3 || request.Username.Length > 20)
            {
                _fail(api, _error(PlayFabErrorCode.InvalidUsername, "Username must be between 3 and 20 characters", 400), errorCallback, customData);
                return;
            }
            // Only an empty value or a missing "@" is rejected here, whereas the service also
            // rejects addresses that are not in a valid email form.
            if (string.IsNullOrEmpty(request.Email) || !request.Email.Contains("@"))
            {
                _fail(api, _error(PlayFabErrorCode.InvalidEmailAddress, "Email address is not valid", 400), errorCallback, customData);
                return;
            }
            if (string.IsNullOrEmpty(request.Password) || request.Password.Length < 6 || request.Password.Length > 100)
            {
                _fail(api, _error(PlayFabErrorCode.InvalidPassword, "Password must be between 6 and 100 characters", 400), errorCallback, customData);
                return;
            }
            if (PlayFabLocalService.FindBy(p => string.Equals(p.Username, request.Username, StringComparison.OrdinalIgnoreCase)) != null)
            {
                _fail(api, _error(PlayFabErrorCode.UsernameNotAvailable, "Username not available", 400), errorCallback, customData);
                return;
            }
            if (PlayFabLocalService.FindBy(p => string.Equals(p.Email, request.Email, StringComparison.OrdinalIgnoreCase)) != null)
            {
                _fail(api, _error(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available", 400), errorCallback, customData);
                return;
            }
            if (!string.IsNullOrEmpty(request.DisplayName) && !_displayNameAvailable(request.DisplayName, null))
            {
                _fail(api, _error(PlayFabErrorCode.NameNotAvailable, "Name not available", 400), errorCallback, customData);
                return;
            }

            PlayFabLocalService.Player player = PlayFabLocalService.CreatePlayer("email:" + request.Email.ToLowerInvariant());
            player.Username = request.Username;
            player.Email = request.Email;
            player.Password = request.Password;
            player.DisplayName = string.IsNullOrEmpty(request.DisplayName) ? null : request.DisplayName;
            player.LastLogin = DateTime.UtcNow;

            string ticket = _newSessionTicket(player.Id);
            RegisterPlayFabUserResult result = new RegisterPlayFabUserResult { PlayFabId = player.Id, SessionTicket = ticket, Username = player.Username };
            _succeed(api, request, result, resultCallback, errorCallback, customData, () => _setSession(player.Id, ticket));
        }

        private static void _login(string api, PlayFabRequestCommon request, PlayFabLocalService.Player player, bool created, GetPlayerCombinedInfoRequestParams info, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData)
        {
            DateTime? lastLogin = player.LastLogin;
            player.LastLogin = DateTime.UtcNow;
            string ticket = _newSessionTicket(player.Id);
            LoginResult result = new LoginResult
            {
                PlayFabId = player.Id,
                SessionTicket = ticket,
                NewlyCreated = created,
                LastLoginTime = lastLogin,
                InfoResultPayload = info != null ? _combinedInfo(player, info) : null
            };
            _succeed(api, request, result, resultCallback, errorCallback, customData, () => _setSession(player.Id, ticket));
        }

        private static GetPlayerCombinedInfoResultPayload _combinedInfo(PlayFabLocalService.Player player, GetPlayerCombinedInfoRequestParams info)
        {
            GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
            if (info.GetUserAccountInfo)
            {
                payload.AccountInfo = new UserAccountInfo
                {
                    PlayFabId = player.Id,
                    Username = player.Username,
                    Created = player.Created,
                    TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName, Created = player.Created, LastLogin = player.LastLogin }
                };
            }
            if (info.GetPlayerStatistics)
            {
                payload.PlayerStatistics = _playerStatistics(player.Id, info.PlayerStatisticNames, null);
            }
            if (info.GetUserData)
            {
                payload.UserData = _userData(player, info.UserDataKeys, true);
                payload.UserDataVersion = player.DataVersion;
            }
            if (info.GetTitleData)
            {
                payload.TitleData = _readTitleData(info.TitleDataKeys);
            }
            return payload;
        }

        // Player data

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            PlayFabLocalService.Player player = string.IsNullOrEmpty(request.PlayFabId) ? self : PlayFabLocalService.FindById(request.PlayFabId);
            if (player == null)
            {
                _fail("GetUserData", _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                return;
            }
            GetUserDataResult result = new GetUserDataResult { DataVersion = player.DataVersion };
            if (request.IfChangedFromDataVersion.HasValue && request.IfChangedFromDataVersion.Value >= player.DataVersion)
            {
                result.Data = new Dictionary<string, UserDataRecord>();
            }
            else
            {
                result.Data = _userData(player, request.Keys, player == self);
            }
            _succeed("GetUserData", request, result, resultCallback, errorCallback, customData, null);
        }

        // A copy of the player's records: all of them for the player, only the public ones for anyone else.
        private static Dictionary<string, UserDataRecord> _userData(PlayFabLocalService.Player player, List<string> keys, bool includePrivate)
        {
            Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, UserDataRecord> pair in player.Data)
            {
                if (keys != null && !keys.Contains(pair.Key))
                {
                    continue;
                }
                if (!includePrivate && pair.Value.Permission != UserDataPermission.Public)
                {
                    continue;
                }
                data[pair.Key] = new UserDataRecord { Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated, Permission = pair.Value.Permission };
            }
            return data;
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            DateTime now = DateTime.UtcNow;
            UserDataPermission permission = request.Permission ?? UserDataPermission.Private;
            if (request.Data != null)
            {
                foreach (KeyValuePair<string, string> pair in request.Data)
                {
                    if (string.IsNullOrEmpty(pair.Key))
                    {
                        _fail("UpdateUserData", _invalidParam("Data", "Keys must not be empty."), errorCallback, customData);
                        return;
                    }
                }
                foreach (KeyValuePair<string, string> pair in request.Data)
                {
                    // A key set to null is removed, as the service does.
                    if (pair.Value == null)
                    {
                        player.Data.Remove(pair.Key);
                    }
                    else
                    {
                        player.Data[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = now, Permission = permission };
                    }
                }
            }
            if (request.KeysToRemove != null)
            {
                foreach (string key in request.KeysToRemove)
                {
                    if (key != null)
                    {
                        player.Data.Remove(key);
                    }
                }
            }
            player.DataVersion++;
            _succeed("UpdateUserData", request, new UpdateUserDataResult { DataVersion = player.DataVersion }, resultCallback, errorCallback, customData, null);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            string name = request.DisplayName;
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25)
            {
                _fail("UpdateUserTitleDisplayName", _invalidParam("DisplayName", "The DisplayName must be between 3 and 25 characters."), errorCallback, customData);
                return;
            }
            if (!_displayNameAvailable(name, player))
            {
                _fail("UpdateUserTitleDisplayName", _error(PlayFabErrorCode.NameNotAvailable, "Name not available", 400), errorCallback, customData);
                return;
            }
            player.DisplayName = name;
            _succeed("UpdateUserTitleDisplayName", request, new UpdateUserTitleDisplayNameResult { DisplayName = name }, resultCallback, errorCallback, customData, null);
        }

        private static bool _displayNameAvailable(string name, PlayFabLocalService.Player self)
        {
            return PlayFabLocalService.FindBy(p => p != self && string.Equals(p.DisplayName, name, StringComparison.OrdinalIgnoreCase)) == null;
        }

        // Statistics

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            if (request.Statistics == null || request.Statistics.Count == 0)
            {
                _fail("UpdatePlayerStatistics", _invalidParam("Statistics", "The Statistics field is required."), errorCallback, customData);
                return;
            }
            foreach (StatisticUpdate update in request.Statistics)
            {
                if (update == null || string.IsNullOrEmpty(update.StatisticName))
                {
                    _fail("UpdatePlayerStatistics", _invalidParam("StatisticName", "The StatisticName field is required."), errorCallback, customData);
                    return;
                }
                PlayFabLocalService.Statistic statistic = PlayFabLocalService.FindStatistic(update.StatisticName);
                int current = statistic != null ? statistic.CurrentVersion : 0;
                if (update.Version.HasValue && update.Version.Value != current)
                {
                    _fail("UpdatePlayerStatistics", _invalidParam("Version", "Statistic " + update.StatisticName + " is at version " + current + "."), errorCallback, customData);
                    return;
                }
            }
            foreach (StatisticUpdate update in request.Statistics)
            {
                PlayFabLocalService.SetStatistic(update.StatisticName, player.Id, update.Value);
            }
            _succeed("UpdatePlayerStatistics", request, new UpdatePlayerStatisticsResult(), resultCallback, errorCallback, customData, null);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            GetPlayerStatisticsResult result = new GetPlayerStatisticsResult
            {
                Statistics = _playerStatistics(player.Id, request.StatisticNames, request.StatisticNameVersions)
            };
            _succeed("GetPlayerStatistics", request, result, resultCallback, errorCallback, customData, null);
        }

        private static List<StatisticValue> _playerStatistics(string playFabId, List<string> names, List<StatisticNameVersion> nameVersions)
        {
            List<StatisticValue> values = new List<StatisticValue>();
            if (nameVersions != null && nameVersions.Count > 0)
            {
                foreach (StatisticNameVersion nameVersion in nameVersions)
                {
                    PlayFabLocalService.Statistic statistic = PlayFabLocalService.FindStatistic(nameVersion.StatisticName);
                    PlayFabLocalService.StatisticEntry entry;
                    if (statistic != null && nameVersion.Version < statistic.Versions.Count && statistic.Versions[(int)nameVersion.Version].TryGetValue(playFabId, out entry))
                    {
                        values.Add(new StatisticValue { StatisticName = nameVersion.StatisticName, Value = entry.Value, Version = nameVersion.Version });
                    }
                }
                return values;
            }
            foreach (KeyValuePair<string, PlayFabLocalService.Statistic> pair in PlayFabLocalService.AllStatistics)
            {
                if (names != null && names.Count > 0 && !names.Contains(pair.Key))
                {
                    continue;
                }
                PlayFabLocalService.StatisticEntry entry;
                if (pair.Value.Versions[pair.Value.CurrentVersion].TryGetValue(playFabId, out entry))
                {
                    values.Add(new StatisticValue { StatisticName = pair.Key, Value = entry.Value, Version = (uint)pair.Value.CurrentVersion });
                }
            }
            return values;
        }

        // Leaderboards

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireLogin();
            const string api = "GetLeaderboard";
            PlayFabError error;
            int version;
            List<PlayerLeaderboardEntry> ranking = _ranking(request.StatisticName, request.Version, null, null, out version, out error);
            int max;
            if (error == null)
            {
                error = _checkRange(request.StartPosition, request.MaxResultsCount, out max);
            }
            else
            {
                max = 0;
            }
            if (error != null)
            {
                _fail(api, error, errorCallback, customData);
                return;
            }
            GetLeaderboardResult result = new GetLeaderboardResult
            {
                Leaderboard = ranking.Skip(request.StartPosition).Take(max).ToList(),
                NextReset = _nextReset(request.StatisticName),
                Version = version
            };
            _succeed(api, request, result, resultCallback, errorCallback, customData, null);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            const string api = "GetLeaderboardAroundPlayer";
            PlayFabLocalService.Player player = string.IsNullOrEmpty(request.PlayFabId) ? self : PlayFabLocalService.FindById(request.PlayFabId);
            if (player == null)
            {
                _fail(api, _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                return;
            }
            PlayFabError error;
            int version;
            List<PlayerLeaderboardEntry> ranking = _ranking(request.StatisticName, request.Version, null, player, out version, out error);
            int max = 0;
            if (error == null)
            {
                error = _checkRange(0, request.MaxResultsCount, out max);
            }
            if (error != null)
            {
                _fail(api, error, errorCallback, customData);
                return;
            }
            GetLeaderboardAroundPlayerResult result = new GetLeaderboardAroundPlayerResult
            {
                Leaderboard = _around(ranking, player.Id, max),
                Version = version
            };
            _succeed(api, request, result, resultCallback, errorCallback, customData, null);
        }

        public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            const string api = "GetFriendLeaderboard";
            PlayFabError error;
            int version;
            HashSet<string> circle = _friendCircle(self);
            List<PlayerLeaderboardEntry> ranking = _ranking(request.StatisticName, request.Version, circle, null, out version, out error);
            int max = 0;
            if (error == null)
            {
                error = _checkRange(request.StartPosition, request.MaxResultsCount, out max);
            }
            if (error != null)
            {
                _fail(api, error, errorCallback, customData);
                return;
            }
            GetLeaderboardResult result = new GetLeaderboardResult
            {
                Leaderboard = ranking.Skip(request.StartPosition).Take(max).ToList(),
                NextReset = _nextReset(request.StatisticName),
                Version = version
            };
            _succeed(api, request, result, resultCallback, errorCallback, customData, null);
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            const string api = "GetFriendLeaderboardAroundPlayer";
            PlayFabLocalService.Player player = string.IsNullOrEmpty(request.PlayFabId) ? self : PlayFabLocalService.FindById(request.PlayFabId);
            if (player == null)
            {
                _fail(api, _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                return;
            }
            PlayFabError error;
            int version;
            HashSet<string> circle = _friendCircle(self);
            circle.Add(player.Id);
            List<PlayerLeaderboardEntry> ranking = _ranking(request.StatisticName, request.Version, circle, player, out version, out error);
            int max = 0;
            if (error == null)
            {
                error = _checkRange(0, request.MaxResultsCount, out max);
            }
            if (error != null)
            {
                _fail(api, error, errorCallback, customData);
                return;
            }
            GetFriendLeaderboardAroundPlayerResult result = new GetFriendLeaderboardAroundPlayerResult
            {
                Leaderboard = _around(ranking, player.Id, max),
                Version = version
            };
            _succeed(api, request, result, resultCallback, errorCallback, customData, null);
        }

        private static HashSet<string> _friendCircle(PlayFabLocalService.Player self)
        {
            HashSet<string> circle = new HashSet<string>(self.Friends.Keys);
            circle.Add(self.Id);
            return circle;
        }

        // The ranked entries of a statistic's version (the current one when none is asked for), limited to
        // 'circle' when given; 'mustInclude' is listed last with a value of 0 when it has no score.
        private static List<PlayerLeaderboardEntry> _ranking(string statisticName, int? requestedVersion, HashSet<string> circle, PlayFabLocalService.Player mustInclude, out int version, out PlayFabError error)
        {
            version = 0;
            error = null;
            List<PlayerLeaderboardEntry> entries = new List<PlayerLeaderboardEntry>();
            if (string.IsNullOrEmpty(statisticName))
            {
                error = _invalidParam("StatisticName", "The StatisticName field is required.");
                return entries;
            }
            PlayFabLocalService.Statistic statistic = PlayFabLocalService.FindStatistic(statisticName);
            int current = statistic != null ? statistic.CurrentVersion : 0;
            version = requestedVersion ?? current;
            if (version < 0 || version > current)
            {
                error = _error(PlayFabErrorCode.LeaderboardVersionNotAvailable, "Leaderboard version " + version + " of " + statisticName + " is not available", 400);
                return entries;
            }
            if (statistic != null)
            {
                Func<string, bool> filter = null;
                if (circle != null)
                {
                    filter = circle.Contains;
                }
                foreach (KeyValuePair<string, PlayFabLocalService.StatisticEntry> pair in PlayFabLocalService.Ranking(statistic, version, filter))
                {
                    entries.Add(_entry(pair.Key, pair.Value.Value, entries.Count));
                }
            }
            if (mustInclude != null && !entries.Any(e => e.PlayFabId == mustInclude.Id))
            {
                entries.Add(_entry(mustInclude.Id, 0, entries.Count));
            }
            return entries;
        }

        // When a statistic that resets weekly next starts a new version.
        private static DateTime? _nextReset(string statisticName)
        {
            PlayFabLocalService.Statistic statistic = PlayFabLocalService.FindStatistic(statisticName);
            return statistic != null && statistic.Weekly ? statistic.NextReset : (DateTime?)null;
        }

        private static PlayerLeaderboardEntry _entry(string playFabId, int value, int position)
        {
            PlayFabLocalService.Player player = PlayFabLocalService.FindById(playFabId);
            return new PlayerLeaderboardEntry
            {
                PlayFabId = playFabId,
                DisplayName = player != null ? player.DisplayName : null,
                StatValue = value,
                Position = position
            };
        }

        // Up to 'max' entries with the player's entry as near the middle as the ranking allows.
        private static List<PlayerLeaderboardEntry> _around(List<PlayerLeaderboardEntry> ranking, string playFabId, int max)
        {
            int index = ranking.FindIndex(e => e.PlayFabId == playFabId);
            int start = Math.Max(0, index - (max - 1) / 2);
            start = Math.Max(0, Math.Min(start, ranking.Count - max));
            return ranking.Skip(start).Take(max).ToList();
        }

        private static PlayFabError _checkRange(int startPosition, int? maxResultsCount, out int max)
        {
            max = maxResultsCount ?? k_DefaultMaxResults;
            if (startPosition < 0)
            {
                return _invalidParam("StartPosition", "StartPosition must not be negative.");
            }
            if (max < 1 || max > k_MaxResultsLimit)
            {
                return _invalidParam("MaxResultsCount", "MaxResultsCount must be between 1 and " + k_MaxResultsLimit + ".");
            }
            return null;
        }

        // Friends

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            List<ClientModels.FriendInfo> friends = new List<ClientModels.FriendInfo>();
            foreach (KeyValuePair<string, List<string>> entry in self.Friends)
            {
                PlayFabLocalService.Player friend = PlayFabLocalService.FindById(entry.Key);
                if (friend != null)
                {
                    friends.Add(new ClientModels.FriendInfo { FriendPlayFabId = friend.Id, TitleDisplayName = friend.DisplayName, Username = friend.Username, Tags = new List<string>(entry.Value) });
                }
            }
            _succeed("GetFriendsList", request, new GetFriendsListResult { Friends = friends }, resultCallback, errorCallback, customData, null);
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            const string api = "AddFriend";
            PlayFabLocalService.Player friend = null;
            if (!string.IsNullOrEmpty(request.FriendPlayFabId))
            {
                friend = PlayFabLocalService.FindById(request.FriendPlayFabId);
            }
            else if (!string.IsNullOrEmpty(request.FriendUsername))
            {
                friend = PlayFabLocalService.FindBy(p => string.Equals(p.Username, request.FriendUsername, StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrEmpty(request.FriendEmail))
            {
                friend = PlayFabLocalService.FindBy(p => string.Equals(p.Email, request.FriendEmail, StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrEmpty(request.FriendTitleDisplayName))
            {
                friend = PlayFabLocalService.FindBy(p => string.Equals(p.DisplayName, request.FriendTitleDisplayName, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                _fail(api, _invalidParam("FriendPlayFabId", "One way of naming the friend is required."), errorCallback, customData);
                return;
            }
            if (friend == null)
            {
                _fail(api, _error(PlayFabErrorCode.AccountNotFound, "User not found", 400), errorCallback, customData);
                return;
            }
            if (friend == self)
            {
                _fail(api, _invalidParam("FriendPlayFabId", "A player cannot add themselves as a friend."), errorCallback, customData);
                return;
            }
            bool created = !self.Friends.ContainsKey(friend.Id);
            if (created)
            {
                self.Friends.Add(friend.Id, new List<string>());
            }
            _succeed(api, request, new AddFriendResult { Created = created }, resultCallback, errorCallback, customData, null);
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player self = _requireLogin();
            self.Friends.Remove(request.FriendPlayFabId);
            _succeed("RemoveFriend", request, new RemoveFriendResult(), resultCallback, errorCallback, customData, null);
        }

        // Title data, events, cloud script

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            _requireLogin();
            GetTitleDataResult result = new GetTitleDataResult { Data = _readTitleData(request.Keys) };
            _succeed("GetTitleData", request, result, resultCallback, errorCallback, customData, null);
        }

        // The title data file named by PlayFabSettings.TitleDataPath: string values as they are, other values
        // as their JSON text. No file: no title data.
        private static Dictionary<string, string> _readTitleData(List<string> keys)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            string path = PlayFabSettings.TitleDataPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return data;
            }
            JObject root;
            try
            {
                root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("PlayFab title data file " + path + " could not be read: " + ex.Message);
                return data;
            }
            if (root == null)
            {
                return data;
            }
            foreach (JProperty property in root.Properties())
            {
                if (keys != null && keys.Count > 0 && !keys.Contains(property.Name))
                {
                    continue;
                }
                data[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Formatting.None);
            }
            return data;
        }

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            if (string.IsNullOrEmpty(request.EventName) || request.EventName.Length > 64)
            {
                _fail("WritePlayerEvent", _invalidParam("EventName", "The EventName field is required and at most 64 characters."), errorCallback, customData);
                return;
            }
            string eventId = PlayFabLocalService.RecordEvent(player.Id, request);
            _succeed("WritePlayerEvent", request, new WriteEventResponse { EventId = eventId }, resultCallback, errorCallback, customData, null);
        }

        // Runs a handler of the title's cloud script (PlayFabCloudScript) as the signed-in player; its answer is the
        // function's result. A name the script has no handler for fails as the service does.
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            PlayFabLocalService.Player player = _requireLogin();
            object result;
            if (!PlayFabCloudScript.Run(request.FunctionName, player, request.FunctionParameter, out result))
            {
                _fail("ExecuteCloudScript", _error(PlayFabErrorCode.CloudScriptNotFound, "No cloud script handler named " + request.FunctionName, 400), errorCallback, customData);
                return;
            }
            _succeed("ExecuteCloudScript", request, new ExecuteCloudScriptResult { FunctionResult = result }, resultCallback, errorCallback, customData, null);
        }

        // Plumbing

        private static void _requireTitleId(string requestTitleId)
        {
            if (string.IsNullOrEmpty(requestTitleId) && string.IsNullOrEmpty(PlayFabSettings.TitleId))
            {
                throw new PlayFabException(PlayFabExceptionCode.TitleNotSet, "Must be have PlayFabSettings.TitleId set to call this method");
            }
        }

        private static PlayFabLocalService.Player _requireLogin()
        {
            PlayFabLocalService.Player player = IsClientLoggedIn() ? PlayFabLocalService.FindById(s_loggedInPlayFabId) : null;
            if (player == null)
            {
                throw new PlayFabException(PlayFabExceptionCode.NotLoggedIn, "Must be logged in to call this method");
            }
            return player;
        }

        private static string _newSessionTicket(string playFabId)
        {
            return playFabId + "-" + Guid.NewGuid().ToString("N");
        }

        private static void _setSession(string playFabId, string ticket)
        {
            s_loggedInPlayFabId = playFabId;
            s_sessionTicket = ticket;
        }

        private static PlayFabError _error(PlayFabErrorCode code, string message, int httpCode)
        {
            return new PlayFabError
            {
                Error = code,
                ErrorMessage = message,
                HttpCode = httpCode,
                HttpStatus = httpCode == 401 ? "Unauthorized" : httpCode == 404 ? "NotFound" : httpCode == 503 ? "ServiceUnavailable" : "BadRequest"
            };
        }

        private static PlayFabError _invalidParam(string field, string message)
        {
            PlayFabError error = _error(PlayFabErrorCode.InvalidParams, "Invalid input parameters", 400);
            error.ErrorDetails = new Dictionary<string, List<string>> { { field, new List<string> { message } } };
            return error;
        }

        private static void _fail(string api, PlayFabError error, Action<PlayFabError> errorCallback, object customData)
        {
            error.ApiEndpoint = "/Client/" + api;
            error.CustomData = customData;
            PlayFabHttp.Enqueue(() =>
            {
                if (errorCallback != null)
                {
                    errorCallback(error);
                }
            });
        }

        private static void _succeed<TResult>(string api, PlayFabRequestCommon request, TResult result, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData, Action onDelivered) where TResult : PlayFabResultCommon
        {
            result.Request = request;
            result.CustomData = customData;
            PlayFabHttp.Enqueue(() =>
            {
                if (onDelivered != null)
                {
                    onDelivered();
                }
                if (resultCallback != null)
                {
                    resultCallback(result);
                }
            });
        }
    }
}
