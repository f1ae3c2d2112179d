// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): ChatClient. The chat server is in this
// process (ChatServer below): clients that connect with the same app id share channels, so a message
// published to a channel reaches every subscribed client here, including the sender. As with Photon Chat,
// the listener's callbacks run inside Service().
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        private readonly IChatClientListener m_listener;
        private readonly List<Action> m_pending = new List<Action>();
        private int m_status = ChatUserStatus.Offline;
        private object m_statusMessage;

        public ChatClient(IChatClientListener listener)
        {
            m_listener = listener;
            State = ChatState.Uninitialized;
            ChatRegion = "EU";
            MessageLimit = 0;
            PublicChannels = new Dictionary<string, ChatChannel>();
            PrivateChannels = new Dictionary<string, ChatChannel>();
        }

        public string AppId { get; private set; }
        public string AppVersion { get; private set; }
        public AuthenticationValues AuthValues { get; set; }
        public string ChatRegion { get; set; }
        public ChatState State { get; private set; }
        public ChatDisconnectCause DisconnectedCause { get; private set; }
        public int MessageLimit;
        public readonly Dictionary<string, ChatChannel> PublicChannels;
        public readonly Dictionary<string, ChatChannel> PrivateChannels;

        public string UserId
        {
            get { return AuthValues != null ? AuthValues.UserId : null; }
        }

        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        /// <summary>Connects to the in-process chat server; the state changes and OnConnected come in Service().
        /// Without an app id the server refuses (InvalidAuthentication).</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
            {
                m_listener.DebugReturn(DebugLevel.WARNING, "Connect() failed: the client is not disconnected (State: " + State + ").");
                return false;
            }
            AppId = appId;
            AppVersion = appVersion;
            if (authValues != null)
            {
                AuthValues = authValues;
            }
            if (AuthValues == null || string.IsNullOrEmpty(AuthValues.UserId))
            {
                AuthValues = new AuthenticationValues(Guid.NewGuid().ToString());
            }
            DisconnectedCause = ChatDisconnectCause.None;
            State = ChatState.ConnectingToNameServer;
            m_pending.Add(() =>
            {
                if (State != ChatState.ConnectingToNameServer)
                {
                    return;
                }
                if (string.IsNullOrEmpty(AppId))
                {
                    DisconnectedCause = ChatDisconnectCause.InvalidAuthentication;
                    State = ChatState.Disconnected;
                    m_listener.DebugReturn(DebugLevel.ERROR, "Authentication failed: no app id.");
                    m_listener.OnChatStateChange(State);
                    m_listener.OnDisconnected();
                    return;
                }
                // This stub goes from ConnectingToNameServer to Authenticated to
                // ConnectedToFrontEnd within one Service call. It never reports
                // ConnectedToNameServer, Authenticating or ConnectingToFrontEnd, which Photon Chat
                // passes through.
                State = ChatState.Authenticated;
                m_listener.OnChatStateChange(State);
                ChatServer.Connect(this);
                m_status = ChatUserStatus.Online;
                State = ChatState.ConnectedToFrontEnd;
                m_listener.OnChatStateChange(State);
                m_listener.OnConnected();
            });
            return true;
        }

        /// <summary>Runs the callbacks that arrived since the last call.</summary>
        public void Service()
        {
            if (m_pending.Count == 0)
            {
                return;
            }
            Action[] due = m_pending.ToArray();
            m_pending.Clear();
            for (int i = 0; i < due.Length; i++)
            {
                due[i]();
            }
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized)
            {
                return;
            }
            ChatServer.Disconnect(this);
            m_status = ChatUserStatus.Offline;
            State = ChatState.Disconnected;
            m_pending.Clear();
            m_pending.Add(() =>
            {
                m_listener.OnChatStateChange(ChatState.Disconnected);
                m_listener.OnDisconnected();
            });
        }

        public bool Subscribe(string[] channels)
        {
            return Subscribe(channels, 0);
        }

        /// <summary>Joins the channels (OnSubscribed follows); messagesFromHistory: 0 none, -1 all kept, n the last n.</summary>
        public bool Subscribe(string[] channels, int messagesFromHistory)
        {
            if (!CanChatOrReport("Subscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }
            string[] names = (string[])channels.Clone();
            m_pending.Add(() =>
            {
                if (!CanChat)
                {
                    return;
                }
                bool[] results = new bool[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    string[] senders;
                    object[] messages;
                    ChatServer.Subscribe(this, names[i], messagesFromHistory, out senders, out messages);
                    ChatChannel channel;
                    if (!PublicChannels.TryGetValue(names[i], out channel))
                    {
                        channel = new ChatChannel(names[i]);
                        channel.MessageLimit = MessageLimit;
                        PublicChannels.Add(names[i], channel);
                    }
                    if (senders.Length > 0)
                    {
                        channel.Add(senders, messages);
                    }
                    // Every channel is reported as joined (true) in this stub, whereas Photon Chat
                    // takes each result from the server's answer.
                    results[i] = true;
                }
                m_listener.OnSubscribed(names, results);
            });
            return true;
        }

        /// <summary>Leaves the channels (OnUnsubscribed follows) and forgets their messages.</summary>
        public bool Unsubscribe(string[] channels)
        {
            if (!CanChatOrReport("Unsubscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }
            string[] names = (string[])channels.Clone();
            m_pending.Add(() =>
            {
                for (int i = 0; i < names.Length; i++)
                {
                    ChatServer.Unsubscribe(this, names[i]);
                    PublicChannels.Remove(names[i]);
                }
                m_listener.OnUnsubscribed(names);
            });
            return true;
        }

        /// <summary>Sends a message to a subscribed channel: every subscriber (this client too) gets it in
        /// OnGetMessages, and the channel keeps it for history.</summary>
        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChatOrReport("PublishMessage"))
            {
                return false;
            }
            if (string.IsNullOrEmpty(channelName) || message == null)
            {
                m_listener.DebugReturn(DebugLevel.WARNING, "PublishMessage parameters must be non-null and not empty.");
                return false;
            }
            if (!PublicChannels.ContainsKey(channelName))
            {
                m_listener.DebugReturn(DebugLevel.ERROR, "PublishMessage failed: not subscribed to channel '" + channelName + "'.");
                return false;
            }
            ChatServer.Publish(this, channelName, message);
            return true;
        }

        /// <summary>Sends a message to a user: the user (if online here) and this client get OnPrivateMessage
        /// on the private channel "ownId:otherId".</summary>
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChatOrReport("SendPrivateMessage"))
            {
                return false;
            }
            if (string.IsNullOrEmpty(target) || message == null)
            {
                m_listener.DebugReturn(DebugLevel.WARNING, "SendPrivateMessage parameters must be non-null and not empty.");
                return false;
            }
            ChatServer.SendPrivate(this, target, message);
            return true;
        }

        public bool SetOnlineStatus(int status)
        {
            return SetOnlineStatus(status, null, true);
        }

        public bool SetOnlineStatus(int status, object message)
        {
            return SetOnlineStatus(status, message, false);
        }

        /// <summary>
        /// This stub only keeps the status and message on this client. Photon Chat sends them to
        /// the server, which passes them to the user's friends through OnStatusUpdate; here
        /// OnStatusUpdate is never called.
        /// </summary>
        private bool SetOnlineStatus(int status, object message, bool skipMessage)
        {
            if (!CanChatOrReport("SetOnlineStatus"))
            {
                return false;
            }
            m_status = status;
            if (!skipMessage)
            {
                m_statusMessage = message;
            }
            return true;
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            if (channelName != null && PublicChannels.TryGetValue(channelName, out channel))
            {
                return true;
            }
            channel = null;
            return channelName != null && PrivateChannels.TryGetValue(channelName, out channel);
        }

        public string GetPrivateChannelNameByUser(string userName)
        {
            return string.Format("{0}:{1}", UserId, userName);
        }

        internal void ReceiveMessage(string channelName, string sender, object message)
        {
            m_pending.Add(() =>
            {
                ChatChannel channel;
                if (!PublicChannels.TryGetValue(channelName, out channel))
                {
                    return;
                }
                channel.Add(sender, message);
                m_listener.OnGetMessages(channelName, new string[] { sender }, new object[] { message });
            });
        }

        internal void ReceivePrivateMessage(string sender, string target, object message)
        {
            m_pending.Add(() =>
            {
                string channelName = GetPrivateChannelNameByUser(sender == UserId ? target : sender);
                ChatChannel channel;
                if (!PrivateChannels.TryGetValue(channelName, out channel))
                {
                    channel = new ChatChannel(channelName);
                    channel.IsPrivate = true;
                    channel.MessageLimit = MessageLimit;
                    PrivateChannels.Add(channelName, channel);
                }
                channel.Add(sender, message);
                m_listener.OnPrivateMessage(sender, message, channelName);
            });
        }

        private bool CanChatOrReport(string operation)
        {
            if (CanChat)
            {
                return true;
            }
            m_listener.DebugReturn(DebugLevel.ERROR, operation + " called while not connected to front end server.");
            return false;
        }
    }

    /// <summary>The in-process chat server: connected clients, channel subscribers and channel history,
    /// per app id.</summary>
    internal static class ChatServer
    {
        private const int HistoryLimit = 100;

        private class Channel
        {
            public readonly List<ChatClient> Subscribers = new List<ChatClient>();
            public readonly List<string> Senders = new List<string>();
            public readonly List<object> Messages = new List<object>();
        }

        private static readonly List<ChatClient> s_clients = new List<ChatClient>();
        private static readonly Dictionary<string, Channel> s_channels = new Dictionary<string, Channel>();

        private static string Key(ChatClient client, string channelName)
        {
            return client.AppId + "\n" + channelName;
        }

        public static void Connect(ChatClient client)
        {
            if (!s_clients.Contains(client))
            {
                s_clients.Add(client);
            }
        }

        public static void Disconnect(ChatClient client)
        {
            s_clients.Remove(client);
            foreach (Channel channel in s_channels.Values)
            {
                channel.Subscribers.Remove(client);
            }
        }

        public static void Subscribe(ChatClient client, string channelName, int messagesFromHistory, out string[] senders, out object[] messages)
        {
            Channel channel;
            string key = Key(client, channelName);
            if (!s_channels.TryGetValue(key, out channel))
            {
                channel = new Channel();
                s_channels.Add(key, channel);
            }
            if (!channel.Subscribers.Contains(client))
            {
                channel.Subscribers.Add(client);
            }
            int count = messagesFromHistory < 0 ? channel.Messages.Count : Math.Min(messagesFromHistory, channel.Messages.Count);
            int start = channel.Messages.Count - count;
            senders = channel.Senders.GetRange(start, count).ToArray();
            messages = channel.Messages.GetRange(start, count).ToArray();
        }

        public static void Unsubscribe(ChatClient client, string channelName)
        {
            Channel channel;
            if (s_channels.TryGetValue(Key(client, channelName), out channel))
            {
                channel.Subscribers.Remove(client);
            }
        }

        public static void Publish(ChatClient sender, string channelName, object message)
        {
            Channel channel;
            if (!s_channels.TryGetValue(Key(sender, channelName), out channel))
            {
                return;
            }
            channel.Senders.Add(sender.UserId);
            channel.Messages.Add(message);
            if (channel.Messages.Count > HistoryLimit)
            {
                channel.Senders.RemoveAt(0);
                channel.Messages.RemoveAt(0);
            }
            foreach (ChatClient subscriber in channel.Subscribers.ToArray())
            {
                subscriber.ReceiveMessage(channelName, sender.UserId, message);
            }
        }

        public static void SendPrivate(ChatClient sender, string target, object message)
        {
            foreach (ChatClient client in s_clients.ToArray())
            {
                if (client.AppId == sender.AppId && client.UserId == target && client != sender)
                {
                    client.ReceivePrivateMessage(sender.UserId, target, message);
                }
            }
            sender.ReceivePrivateMessage(sender.UserId, target, message);
        }
    }
}
