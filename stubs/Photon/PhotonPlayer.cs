// Stand-in for Photon PUN (classic 1.x): PhotonPlayer, a player in a room of the in-process server.
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// A room member whose ID serves as both hash code and equality key. Unlike PUN, a new local
/// NickName is only stored in this process and is not sent to the room's other players.
/// </summary>
public class PhotonPlayer
{
    private int m_actorID = -1;
    private string m_nickName = string.Empty;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        IsLocal = isLocal;
        m_actorID = actorID;
        m_nickName = name ?? string.Empty;
        CustomProperties = new Hashtable();
    }

    public int ID
    {
        get { return m_actorID; }
    }

    public readonly bool IsLocal;

    public string UserId { get; internal set; }

    public string NickName
    {
        get { return m_nickName; }
        set
        {
            if (!IsLocal)
            {
                UnityEngine.Debug.LogWarning("Error: Cannot change the name of a remote player!");
                return;
            }
            if (string.IsNullOrEmpty(value) || value.Equals(m_nickName))
            {
                return;
            }
            m_nickName = value;
        }
    }

    public bool IsMasterClient
    {
        get
        {
            if (PhotonNetwork.offlineMode && IsLocal)
            {
                return true;
            }
            Room room = PhotonNetwork.room;
            return room != null && room.MasterClientId == m_actorID;
        }
    }

    public bool IsInactive { get; internal set; }

    public Hashtable CustomProperties { get; internal set; }

    internal void ChangeLocalID(int newID)
    {
        m_actorID = newID;
    }

    internal void SetNickNameFromServer(string name)
    {
        m_nickName = name ?? string.Empty;
    }

    public static PhotonPlayer Find(int ID)
    {
        Room room = PhotonNetwork.room;
        if (room == null)
        {
            return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
        }
        return room.GetPlayer(ID);
    }

    public override bool Equals(object p)
    {
        PhotonPlayer pp = p as PhotonPlayer;
        return pp != null && GetHashCode() == pp.GetHashCode();
    }

    public override int GetHashCode()
    {
        return ID;
    }

    public override string ToString()
    {
        if (string.IsNullOrEmpty(NickName))
        {
            return string.Format("#{0:00}{1}{2}", ID, IsInactive ? " (inactive)" : " ", IsMasterClient ? "(master)" : "");
        }
        return string.Format("'{0}'{1}{2}", NickName, IsInactive ? " (inactive)" : " ", IsMasterClient ? "(master)" : "");
    }
}
