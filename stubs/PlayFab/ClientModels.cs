// Stand-in for the PlayFab client SDK models (PlayFab.SharedModels, PlayFab.ClientModels): the request and
// result classes of the client calls the game makes, with public fields as in the SDK.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
        public object CustomData;
    }
}

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    // Sign-in

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerStatistics;
        public bool GetUserData;
        public bool GetTitleData;
        public bool GetUserAccountInfo;
        public List<string> PlayerStatisticNames;
        public List<string> UserDataKeys;
        public List<string> TitleDataKeys;
    }

    public class UserAccountInfo
    {
        /// <summary>
        /// The SDK's class also holds the linked-account details (Facebook, Steam and other
        /// platforms), which this stub lacks.
        /// </summary>
        public string PlayFabId;
        public string Username;
        public DateTime Created;
        public UserTitleInfo TitleInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public DateTime Created;
        public DateTime? LastLogin;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        /// <summary>
        /// The SDK's payload also carries inventories, virtual currency and read-only data, which
        /// this stub lacks.
        /// </summary>
        public UserAccountInfo AccountInfo;
        public List<StatisticValue> PlayerStatistics;
        public Dictionary<string, UserDataRecord> UserData;
        public uint UserDataVersion;
        public Dictionary<string, string> TitleData;
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithSteamRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string SteamTicket;
        public bool? CreateAccount;
    }

    public class LoginWithEmailAddressRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Email;
        public string Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public DateTime? LastLoginTime;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Email;
        public string Password;
        public string DisplayName;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
    }

    // Player data

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }

    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public List<string> Keys;
        public uint? IfChangedFromDataVersion;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
        public uint DataVersion;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
        public uint DataVersion;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    // Statistics and leaderboards

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
        public uint? Version;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
        public uint Version;
    }

    public class StatisticNameVersion
    {
        public string StatisticName;
        public uint Version;
    }

    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult : PlayFabResultCommon
    {
    }

    public class GetPlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<string> StatisticNames;
        public List<StatisticNameVersion> StatisticNameVersions;
    }

    public class GetPlayerStatisticsResult : PlayFabResultCommon
    {
        public List<StatisticValue> Statistics;
    }

    public class PlayerLeaderboardEntry
    {
        public string DisplayName;
        public string PlayFabId;
        public int Position;
        public int StatValue;
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public int? Version;
    }

    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
        public DateTime? NextReset;
        public int Version;
    }

    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string StatisticName;
        public int? MaxResultsCount;
        public int? Version;
    }

    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
        public int Version;
    }

    public class GetFriendLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public int? Version;
    }

    public class GetFriendLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public string StatisticName;
        public int? MaxResultsCount;
        public int? Version;
    }

    public class GetFriendLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
        public int Version;
    }

    // Friends

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
        public string Username;
        public List<string> Tags;
    }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
        public bool? IncludeFacebookFriends;
        public bool? IncludeSteamFriends;
    }

    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
        public string FriendUsername;
        public string FriendEmail;
        public string FriendTitleDisplayName;
    }

    public class AddFriendResult : PlayFabResultCommon
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult : PlayFabResultCommon
    {
    }

    // Title data, events, cloud script

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    public class WriteClientPlayerEventRequest : PlayFabRequestCommon
    {
        public string EventName;
        public Dictionary<string, object> Body;
        public DateTime? Timestamp;
    }

    public class WriteEventResponse : PlayFabResultCommon
    {
        public string EventId;
    }

    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public object FunctionResult;
    }
}
