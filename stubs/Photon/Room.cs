// Stand-in for Photon PUN (classic 1.x): RoomInfo (a room as a lobby lists it) and Room (the room the
// local player is in). Rooms live in this process (see PhotonServer.cs).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
    protected string nameField;
    protected byte maxPlayersField;
    protected bool openField = true;
    protected bool visibleField = true;
    protected int playerCountField;
    private readonly Hashtable m_customProperties = new Hashtable();

    protected internal RoomInfo(string roomName, Hashtable roomProperties)
    {
        nameField = roomName;
        if (roomProperties != null)
        {
            PhotonProperties.MergeStringKeys(m_customProperties, roomProperties);
        }
    }

    public bool removedFromList { get; internal set; }

    public string Name
    {
        get { return nameField; }
    }

    public Hashtable CustomProperties
    {
        get { return m_customProperties; }
    }

    public virtual int PlayerCount
    {
        get { return playerCountField; }
        internal set { playerCountField = value; }
    }

    internal void CopyFlags(byte maxPlayers, bool open, bool visible)
    {
        maxPlayersField = maxPlayers;
        openField = open;
        visibleField = visible;
    }

    public override bool Equals(object other)
    {
        RoomInfo otherRoomInfo = other as RoomInfo;
        return otherRoomInfo != null && Name.Equals(otherRoomInfo.nameField);
    }

    public override int GetHashCode()
    {
        return nameField == null ? 0 : nameField.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", nameField, visibleField ? "visible" : "hidden", openField ? "open" : "closed", maxPlayersField, PlayerCount);
    }
}

public class Room : RoomInfo
{
    private readonly List<PhotonPlayer> m_players = new List<PhotonPlayer>();
    private string[] m_propertiesListedInLobby = new string[0];

    internal Room(string roomName, RoomOptions options, TypedLobby lobby, bool offline) : base(roomName, options == null ? null : options.CustomRoomProperties)
    {
        if (options == null)
        {
            options = new RoomOptions();
        }
        Lobby = lobby ?? TypedLobby.Default;
        IsOffline = offline;
        visibleField = options.IsVisible;
        openField = options.IsOpen;
        maxPlayersField = options.MaxPlayers;
        if (options.CustomRoomPropertiesForLobby != null)
        {
            m_propertiesListedInLobby = (string[])options.CustomRoomPropertiesForLobby.Clone();
        }
        NextActorNumber = 1;
        CreatedOrder = ++s_createdCount;
    }

    private static int s_createdCount;

    internal TypedLobby Lobby { get; private set; }
    internal bool IsOffline { get; private set; }
    internal int MasterClientId { get; set; }
    internal int NextActorNumber { get; set; }
    internal int CreatedOrder { get; private set; }
    internal string[] ExpectedUsers { get; set; }

    internal List<PhotonPlayer> Players
    {
        get { return m_players; }
    }

    internal PhotonPlayer GetPlayer(int id)
    {
        for (int i = 0; i < m_players.Count; i++)
        {
            if (m_players[i].ID == id)
            {
                return m_players[i];
            }
        }
        return null;
    }

    public new string Name
    {
        get { return nameField; }
        internal set { nameField = value; }
    }

    public new bool IsOpen
    {
        get { return openField; }
        // Only the local flag changes here. In PUN, the setter also sends the new value to the
        // server unless the client is in offline mode.
        set
        {
            if (!Equals(PhotonNetwork.room))
            {
                UnityEngine.Debug.LogWarning("Can't set open when not in that room.");
                return;
            }
            openField = value;
        }
    }

    public new bool IsVisible
    {
        get { return visibleField; }
        // As with IsOpen, nothing is sent to a server here, unlike PUN outside offline mode.
        set
        {
            if (!Equals(PhotonNetwork.room))
            {
                UnityEngine.Debug.LogWarning("Can't set visible when not in that room.");
                return;
            }
            visibleField = value;
        }
    }

    public new int MaxPlayers
    {
        get { return maxPlayersField; }
        set
        {
            if (!Equals(PhotonNetwork.room))
            {
                UnityEngine.Debug.LogWarning("Can't set MaxPlayers when not in that room.");
                return;
            }
            if (value > 255)
            {
                UnityEngine.Debug.LogWarning("Can't set Room.MaxPlayers to: " + value + ". Using max value: 255.");
                value = 255;
            }
            // Nothing is sent to a server here. In PUN, a changed value is also sent to the server
            // unless the client is in offline mode.
            maxPlayersField = (byte)(value < 0 ? 0 : value);
        }
    }

    public override int PlayerCount
    {
        get { return m_players.Count; }
    }

    /// <summary>Merges the properties into the room's (string keys; null values remove a key). With expected
    /// values, nothing changes unless the room's current values match them. Everyone in the room gets
    /// OnPhotonCustomRoomPropertiesChanged with what changed.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        // webForward is ignored here. In PUN, it asks the server to forward the property change to
        // the app's web hooks.
        if (propertiesToSet == null || propertiesToSet.Count == 0)
        {
            return;
        }
        if (expectedValues != null && expectedValues.Count > 0 && !PhotonProperties.Matches(CustomProperties, expectedValues))
        {
            return;
        }
        Hashtable changed = PhotonProperties.MergeStringKeys(CustomProperties, propertiesToSet);
        if (changed.Count > 0 && Equals(PhotonNetwork.room))
        {
            PhotonNetwork.Server.Enqueue(IsOffline, null, "OnPhotonCustomRoomPropertiesChanged", new object[] { changed });
        }
    }

    /// <summary>What a lobby lists of this room: name, counts, flags and the lobby-listed properties only.</summary>
    internal RoomInfo ToLobbyInfo()
    {
        Hashtable listed = new Hashtable();
        for (int i = 0; i < m_propertiesListedInLobby.Length; i++)
        {
            string key = m_propertiesListedInLobby[i];
            if (key != null && CustomProperties.ContainsKey(key))
            {
                listed[key] = CustomProperties[key];
            }
        }
        RoomInfo info = new RoomInfo(nameField, listed);
        info.PlayerCount = m_players.Count;
        info.CopyFlags(maxPlayersField, openField, visibleField);
        return info;
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {4}/{3} players.", nameField, visibleField ? "visible" : "hidden", openField ? "open" : "closed", maxPlayersField, PlayerCount);
    }
}
