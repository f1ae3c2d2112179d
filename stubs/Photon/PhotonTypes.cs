// Stand-in for Photon PUN (classic 1.x): enums, attributes and small value types of the PUN API
// (global namespace as in PUN 1.x).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

public enum ClientState
{
    Uninitialized,
    PeerCreated,
    Queued,
    Authenticated,
    JoinedLobby,
    DisconnectingFromMasterserver,
    ConnectingToGameserver,
    ConnectedToGameserver,
    Joining,
    Joined,
    Leaving,
    DisconnectingFromGameserver,
    ConnectingToMasterserver,
    QueuedComingFromGameserver,
    Disconnecting,
    Disconnected,
    ConnectedToMaster,
    ConnectingToNameServer,
    ConnectedToNameServer,
    DisconnectingFromNameServer,
    Authenticating
}

public enum DisconnectCause
{
    DisconnectByServerUserLimit = 1042,
    ExceptionOnConnect = 1023,
    DisconnectByServerTimeout = 1041,
    DisconnectByServerLogic = 1043,
    Exception = 1026,
    InvalidAuthentication = 32767,
    MaxCcuReached = 32757,
    InvalidRegion = 32756,
    SecurityExceptionOnConnect = 1022,
    DisconnectByClientTimeout = 1040,
    InternalReceiveException = 1039,
    AuthenticationTicketExpired = 32753
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    Oculus = 3,
    PlayStation = 4,
    Xbox = 5,
    None = byte.MaxValue
}

/// <summary>Error codes the server answers operations with.</summary>
internal static class ErrorCode
{
    public const int InvalidOperation = -2;
    public const int GameFull = 32765;
    public const int GameClosed = 32764;
    public const int NoRandomMatchFound = 32760;
    public const int GameDoesNotExist = 32758;
    public const int GameIdAlreadyExists = 32766;
}

/// <summary>A lobby: its name and type. The default lobby has an empty name.</summary>
public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name;
    public LobbyType Type;

    public TypedLobby()
    {
        Name = string.Empty;
        Type = LobbyType.Default;
    }

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }

    public override string ToString()
    {
        return string.Format("lobby '{0}'[{1}]", Name, Type);
    }
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

/// <summary>Authentication values sent on connect: the UserId is what friends are found by.</summary>
public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId;

    public AuthenticationValues()
    {
    }

    public override string ToString()
    {
        return string.Format("AuthenticationValues UserId: {0}, AuthType: {1}", UserId, AuthType);
    }
}

/// <summary>Online state of a user looked up with PhotonNetwork.FindFriends.</summary>
public class FriendInfo
{
    public string UserId { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }

    public bool IsInRoom
    {
        get { return IsOnline && !string.IsNullOrEmpty(Room); }
    }

    public override string ToString()
    {
        return string.Format("{0}\t is: {1}", UserId, !IsOnline ? "offline" : (IsInRoom ? "playing" : "on master"));
    }
}

/// <summary>Who sent a message, from which view and when.</summary>
public struct PhotonMessageInfo
{
    private readonly int m_timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        m_timeInt = timestamp;
        photonView = view;
    }

    public double timestamp
    {
        get
        {
            uint u = (uint)m_timeInt;
            return u / 1000.0;
        }
    }

    public override string ToString()
    {
        return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
    }
}

/// <summary>The data that OnPhotonSerializeView writes (SendNext) or reads (ReceiveNext), in order.</summary>
public class PhotonStream
{
    private bool m_write;
    private readonly List<object> m_data;
    private byte m_currentItem;

    public PhotonStream(bool write, object[] incomingData)
    {
        m_write = write;
        m_data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting
    {
        get { return m_write; }
    }

    public object ReceiveNext()
    {
        if (m_write)
        {
            UnityEngine.Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        // Reading past the last item logs an error and returns null in this stub. PUN's
        // ReceiveNext has no such check and indexes its data directly, so it throws instead.
        if (m_currentItem >= m_data.Count)
        {
            UnityEngine.Debug.LogError("Error: the stream has no more items to read.");
            return null;
        }
        object obj = m_data[m_currentItem];
        m_currentItem++;
        return obj;
    }

    public void SendNext(object obj)
    {
        if (!m_write)
        {
            UnityEngine.Debug.LogError("Error: you cannot write/send to this stream that you are reading!");
            return;
        }
        m_data.Add(obj);
    }

    public object[] ToArray()
    {
        return m_data.ToArray();
    }
}
