// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): states, statuses, the listener interface and
// the authentication values the chat client sends.
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        Uninitialized,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        Authenticated,
        DisconnectingFromNameServer,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        DisconnectingFromFrontEnd,
        QueuedComingFromFrontEnd,
        Disconnecting,
        Disconnected
    }

    public enum ChatDisconnectCause
    {
        None,
        DisconnectByServerUserLimit,
        ExceptionOnConnect,
        DisconnectByServer,
        TimeoutDisconnect,
        Exception,
        InvalidAuthentication,
        MaxCcuReached,
        InvalidRegion,
        OperationNotAllowedInCurrentState,
        CustomAuthenticationFailed
    }

    /// <summary>The online statuses a chat user can set (custom values above 6 are allowed).</summary>
    public static class ChatUserStatus
    {
        /// <summary>
        /// Photon Chat also defines Invisible (1), Away (3), DND (4), LFG (5) and Playing (6),
        /// which this stub omits.
        /// </summary>
        public const int Offline = 0;
        public const int Online = 2;
    }

    /// <summary>
    /// Only UserId here; Photon's class also holds the auth type, parameters, post data and token.
    /// </summary>
    public class AuthenticationValues
    {
        public string UserId { get; set; }

        public AuthenticationValues()
        {
        }

        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        public override string ToString()
        {
            return string.Format("AuthenticationValues UserId: {0}", UserId);
        }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnDisconnected();

        void OnConnected();

        void OnChatStateChange(ChatState state);

        void OnGetMessages(string channelName, string[] senders, object[] messages);

        void OnPrivateMessage(string sender, object message, string channelName);

        void OnSubscribed(string[] channels, bool[] results);

        void OnUnsubscribed(string[] channels);

        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }
}
