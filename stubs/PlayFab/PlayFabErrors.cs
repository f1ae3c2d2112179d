// Stand-in for the PlayFab client SDK: error codes, the error object handed to onError callbacks, and the
// exception the SDK throws for calls it refuses outright (no title id set, not signed in).
using System;
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    /// <summary>
    /// Only a subset of the SDK's error codes is listed; the SDK's enum has hundreds, so a code
    /// missing here has no name in this stub.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Unknown = 1,
        ConnectionError = 2,
        JsonParseError = 3,
        Success = 0,
        UnkownError = 500,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        AccountBanned = 1002,
        InvalidUsernameOrPassword = 1003,
        InvalidTitleId = 1004,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        InvalidSteamTicket = 1010,
        AccountAlreadyLinked = 1011,
        InvalidSessionTicket = 1015,
        NotAuthenticated = 1074,
        NameNotAvailable = 1058,
        InvalidRequest = 1071,
        NotAuthorized = 1089,
        DataUpdateRateExceeded = 1091,
        ProfaneDisplayName = 1105,
        DownstreamServiceUnavailable = 1127,
        APIRequestsDisabledForTitle = 1129,
        InvalidContentType = 1131,
        InvalidEmailOrPassword = 1142,
        OverLimit = 1214,
        UnknownError = 1232,
        NotAuthorizedByTitle = 1191,
        ConcurrentEditError = 1198,
        ServiceUnavailable = 1123,
        InvalidAPIEndpoint = 1280,
        LeaderboardVersionNotAvailable = 1302,
        StatisticNotFound = 1303,
        CloudScriptNotFound = 1337,
        AccountDeleted = 1289,
        ProfileDoesNotExist = 1290,
        TitleDeleted = 1345,
        APIClientRequestRateLimitExceeded = 1342,
        APIConcurrentRequestLimitExceeded = 1343,
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public override string ToString()
        {
            return GenerateErrorReport();
        }

        // The endpoint and message, then one line per invalid argument.
        public string GenerateErrorReport()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ApiEndpoint);
            sb.Append(": ");
            sb.Append(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (KeyValuePair<string, List<string>> pair in ErrorDetails)
                {
                    sb.Append("\n");
                    sb.Append(pair.Key);
                    sb.Append(": ");
                    sb.Append(string.Join(", ", pair.Value.ToArray()));
                }
            }
            return sb.ToString();
        }
    }

    public enum PlayFabExceptionCode
    {
        DeviceNotSupported,
        EntityTokenNotSet,
        NotLoggedIn,
        TitleNotSet,
        AuthContextRequired,
    }

    public class PlayFabException : Exception
    {
        public readonly PlayFabExceptionCode Code;

        public PlayFabException(PlayFabExceptionCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
