// Stand-in for Photon PUN (classic 1.x): PhotonNetwork, the static API. Rooms, lobbies and players are
// kept by an in-process server (PhotonServer.cs). Offline mode works as PUN's: rooms at once, the local
// player alone and master. Online, ConnectUsingSettings "connects" and every operation is answered on a
// later frame with PUN's callbacks.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Holds one local client's connection state, room, lobby and player in static fields and answers
/// PUN's calls through the PhotonServer instance. Online calls first set a pending state such as
/// Joining or Leaving, then queue a closure that checks that state again before it changes anything
/// or sends callbacks, so a Disconnect or switch to offline in between makes the queued answer do
/// nothing. Unlike PUN, no code here sends anything to other players' clients: RPCs to others,
/// instantiations and destroys act only on this client.
/// </summary>
public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    internal static readonly PhotonServer Server = new PhotonServer();

    private static bool s_offlineMode;
    private static ClientState s_state = ClientState.PeerCreated;
    private static Room s_room;
    private static TypedLobby s_lobby = TypedLobby.Default;
    private static bool s_insideLobby;
    private static readonly PhotonPlayer s_player = new PhotonPlayer(true, -1, string.Empty);
    private static int s_sendRate = 20;
    private static int s_sendRateOnSerialize = 10;
    private static bool s_isMessageQueueRunning = true;
    private static ServerSettings s_serverSettings;
    private static readonly List<GameObject> s_instantiated = new List<GameObject>();
    private static int s_lastUsedViewSubId;
    private static int s_lastUsedSceneViewId;

    public static string gameVersion { get; set; }

    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;

    public static AuthenticationValues AuthValues { get; set; }

    public static List<FriendInfo> Friends { get; internal set; } = new List<FriendInfo>();

    // ---- settings ----

    public static ServerSettings PhotonServerSettings
    {
        get
        {
            if (s_serverSettings == null)
            {
                s_serverSettings = Resources.Load<ServerSettings>("PhotonServerSettings");
                if (s_serverSettings == null)
                {
                    s_serverSettings = ScriptableObject.CreateInstance<ServerSettings>();
                }
            }
            return s_serverSettings;
        }
    }

    /// <summary>How often per second PUN sends; lowering it below sendRateOnSerialize lowers that too.</summary>
    public static int sendRate
    {
        get { return s_sendRate; }
        set
        {
            s_sendRate = value;
            if (value < s_sendRateOnSerialize)
            {
                s_sendRateOnSerialize = value;
            }
        }
    }

    /// <summary>How often per second OnPhotonSerializeView runs; never above sendRate.</summary>
    public static int sendRateOnSerialize
    {
        get { return s_sendRateOnSerialize; }
        set
        {
            if (value > s_sendRate)
            {
                UnityEngine.Debug.LogError("Error: Can not set the OnSerialize rate higher than the overall SendRate.");
                value = s_sendRate;
            }
            s_sendRateOnSerialize = value;
        }
    }

    /// <summary>While false, answers from the server (callbacks) wait.</summary>
    public static bool isMessageQueueRunning
    {
        get { return s_isMessageQueueRunning; }
        set { s_isMessageQueueRunning = value; }
    }

    public static int ServerTimestamp
    {
        // Local unscaled time in milliseconds since startup. In PUN this value comes from the
        // Photon server's clock, so all clients in a room share it; here each process has its own.
        get { return (int)(Time.unscaledTime * 1000.0); }
    }

    // ---- connection state ----

    public static bool offlineMode
    {
        get { return s_offlineMode; }
        set
        {
            if (value == s_offlineMode)
            {
                return;
            }
            if (value && connected)
            {
                UnityEngine.Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            s_offlineMode = value;
            s_room = null;
            s_insideLobby = false;
            s_player.ChangeLocalID(-1);
            if (value)
            {
                Server.Enqueue(true, null, "OnConnectedToMaster", null);
            }
        }
    }

    public static bool connected
    {
        get
        {
            if (s_offlineMode)
            {
                return true;
            }
            switch (s_state)
            {
                case ClientState.ConnectedToMaster:
                case ClientState.JoinedLobby:
                case ClientState.Joining:
                case ClientState.Joined:
                case ClientState.Leaving:
                    return true;
            }
            return false;
        }
    }

    public static bool connectedAndReady
    {
        get
        {
            if (s_offlineMode)
            {
                return true;
            }
            return s_state == ClientState.ConnectedToMaster || s_state == ClientState.JoinedLobby || s_state == ClientState.Joined;
        }
    }

    public static ConnectionState connectionState
    {
        get
        {
            if (s_offlineMode)
            {
                return ConnectionState.Connected;
            }
            switch (s_state)
            {
                case ClientState.PeerCreated:
                case ClientState.Uninitialized:
                case ClientState.Disconnected:
                    return ConnectionState.Disconnected;
                case ClientState.ConnectingToMasterserver:
                    return ConnectionState.Connecting;
                case ClientState.Disconnecting:
                    return ConnectionState.Disconnecting;
            }
            return ConnectionState.Connected;
        }
    }

    public static ClientState connectionStateDetailed
    {
        get
        {
            if (s_offlineMode)
            {
                return s_room != null ? ClientState.Joined : ClientState.ConnectedToMaster;
            }
            return s_state;
        }
    }

    public static bool inRoom
    {
        get { return connectionStateDetailed == ClientState.Joined && s_room != null; }
    }

    // ---- players and room ----

    public static Room room
    {
        get { return s_room; }
    }

    public static PhotonPlayer player
    {
        get { return s_player; }
    }

    public static string playerName
    {
        get { return s_player.NickName; }
        set { s_player.NickName = value; }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (s_offlineMode)
            {
                return s_player;
            }
            return s_room == null ? null : s_room.GetPlayer(s_room.MasterClientId);
        }
    }

    public static bool isMasterClient
    {
        get
        {
            if (s_offlineMode)
            {
                return true;
            }
            return s_room != null && s_room.MasterClientId == s_player.ID;
        }
    }

    // ---- connect / disconnect ----

    /// <summary>Connects to the in-process master server: OnConnectedToMaster follows on a later frame.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (!s_offlineMode && s_state != ClientState.PeerCreated && s_state != ClientState.Disconnected && s_state != ClientState.Uninitialized)
        {
            UnityEngine.Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + s_state);
            return false;
        }
        if (s_offlineMode)
        {
            UnityEngine.Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            s_offlineMode = false;
            s_room = null;
            s_player.ChangeLocalID(-1);
        }
        // Unlike PUN, PhotonServerSettings is never read here: no app id, region or host type is
        // used, and a settings file set to offline mode does not start offline mode.
        PhotonNetwork.gameVersion = gameVersion;
        s_state = ClientState.ConnectingToMasterserver;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || s_state != ClientState.ConnectingToMasterserver)
            {
                return;
            }
            s_player.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : Guid.NewGuid().ToString();
            s_state = ClientState.ConnectedToMaster;
            Server.SendMonoMessage("OnConnectedToMaster");
        });
        return true;
    }

    /// <summary>Leaves any room and disconnects; OnDisconnectedFromPhoton follows. Offline, it ends offline mode.</summary>
    public static void Disconnect()
    {
        if (s_offlineMode)
        {
            s_offlineMode = false;
            s_room = null;
            s_insideLobby = false;
            s_player.ChangeLocalID(-1);
            s_state = ClientState.Disconnected;
            Server.Enqueue(true, null, "OnDisconnectedFromPhoton", null);
            return;
        }
        if (s_state == ClientState.PeerCreated || s_state == ClientState.Disconnected || s_state == ClientState.Uninitialized)
        {
            UnityEngine.Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + s_state);
            return;
        }
        if (s_room != null)
        {
            Server.RemovePlayer(s_room, s_player);
            s_room = null;
            CleanupInstantiated();
        }
        s_insideLobby = false;
        s_player.ChangeLocalID(-1);
        s_state = ClientState.Disconnected;
        Server.Enqueue(false, null, "OnDisconnectedFromPhoton", null);
    }

    /// <summary>Enters the lobby (on the master server, outside rooms): OnJoinedLobby and
    /// OnReceivedRoomListUpdate follow, and GetRoomList lists the lobby's visible rooms.</summary>
    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (s_offlineMode || (s_state != ClientState.ConnectedToMaster && s_state != ClientState.JoinedLobby))
        {
            UnityEngine.Debug.LogWarning("JoinLobby() failed. Can only join a lobby when connected to the master server (not offline, not in a room). State: " + connectionStateDetailed);
            return false;
        }
        TypedLobby target = typedLobby ?? TypedLobby.Default;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || (s_state != ClientState.ConnectedToMaster && s_state != ClientState.JoinedLobby))
            {
                return;
            }
            s_lobby = target;
            s_insideLobby = true;
            s_state = ClientState.JoinedLobby;
            Server.SendMonoMessage("OnJoinedLobby");
            Server.SendMonoMessage("OnReceivedRoomListUpdate");
        });
        return true;
    }

    /// <summary>The visible rooms of the lobby the client is in (lobby-listed properties only).</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (s_offlineMode || !s_insideLobby)
        {
            return new RoomInfo[0];
        }
        return Server.ListLobby(s_lobby);
    }

    // ---- rooms ----

    public static bool CreateRoom(string roomName)
    {
        return CreateRoom(roomName, null, null, null);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return CreateRoom(roomName, roomOptions, typedLobby, null);
    }

    /// <summary>Creates and enters a room: OnCreatedRoom and OnJoinedRoom, or OnPhotonCreateRoomFailed
    /// (code, message) when the name is taken.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
    {
        if (s_offlineMode)
        {
            if (s_room != null)
            {
                UnityEngine.Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, roomOptions, true);
            return true;
        }
        if (!CanCallMasterOperation("CreateRoom"))
        {
            return false;
        }
        TypedLobby lobbyForRoom = typedLobby ?? (s_insideLobby ? s_lobby : TypedLobby.Default);
        s_state = ClientState.Joining;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || s_state != ClientState.Joining)
            {
                return;
            }
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (Server.FindRoom(name) != null)
            {
                s_state = s_insideLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                Server.SendMonoMessage("OnPhotonCreateRoomFailed", (short)ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist.");
                return;
            }
            Room created = new Room(name, roomOptions, lobbyForRoom, false);
            created.ExpectedUsers = expectedUsers;
            Server.Rooms.Add(created);
            EnterRoom(created);
            Server.SendMonoMessage("OnCreatedRoom");
            Server.SendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        return JoinRoom(roomName, null);
    }

    /// <summary>Enters an existing room by name (visible or not): OnJoinedRoom, or OnPhotonJoinRoomFailed
    /// (code, message) when it doesn't exist, is closed or full.</summary>
    public static bool JoinRoom(string roomName, string[] expectedUsers)
    {
        if (s_offlineMode)
        {
            if (s_room != null)
            {
                UnityEngine.Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, null, false);
            return true;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            UnityEngine.Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        if (!CanCallMasterOperation("JoinRoom"))
        {
            return false;
        }
        s_state = ClientState.Joining;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || s_state != ClientState.Joining)
            {
                return;
            }
            Room target = Server.FindRoom(roomName);
            short code = 0;
            string message = null;
            if (target == null)
            {
                code = (short)ErrorCode.GameDoesNotExist;
                message = "Game does not exist";
            }
            else if (!target.IsOpen)
            {
                code = (short)ErrorCode.GameClosed;
                message = "Game closed";
            }
            else if (target.MaxPlayers > 0 && target.PlayerCount >= target.MaxPlayers)
            {
                code = (short)ErrorCode.GameFull;
                message = "Game full";
            }
            if (message != null)
            {
                s_state = s_insideLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                Server.SendMonoMessage("OnPhotonJoinRoomFailed", code, message);
                return;
            }
            EnterRoom(target);
            Server.SendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        return JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null, null);
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        return JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, MatchmakingMode.FillRoom, null, null, null);
    }

    /// <summary>Enters a room of the lobby that is open, visible, not full and matches the expected
    /// properties, max players and (in an SqlLobby) the SQL filter over C0..C9: OnJoinedRoom, or
    /// OnPhotonRandomJoinFailed (code, message). Offline, it makes an "offline room" at once.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
                                      TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (s_offlineMode)
        {
            if (s_room != null)
            {
                UnityEngine.Debug.LogError("JoinRandomRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom("offline room", null, true);
            return true;
        }
        if (!CanCallMasterOperation("JoinRandomRoom"))
        {
            return false;
        }
        TypedLobby lobbyToSearch = typedLobby ?? (s_insideLobby ? s_lobby : TypedLobby.Default);
        Hashtable expected = expectedCustomRoomProperties == null ? null : (Hashtable)expectedCustomRoomProperties.Clone();
        s_state = ClientState.Joining;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || s_state != ClientState.Joining)
            {
                return;
            }
            short code;
            string message;
            Room target = Server.MatchRandom(expected, expectedMaxPlayers, matchingType, lobbyToSearch, sqlLobbyFilter, out code, out message);
            if (target == null)
            {
                s_state = s_insideLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                Server.SendMonoMessage("OnPhotonRandomJoinFailed", code, message);
                return;
            }
            EnterRoom(target);
            Server.SendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>Leaves the room: the objects this client instantiated go with it; OnLeftRoom follows (and,
    /// online, OnConnectedToMaster once back on the master server).</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (s_offlineMode)
        {
            s_room = null;
            s_player.ChangeLocalID(-1);
            CleanupInstantiated();
            Server.Enqueue(true, null, "OnLeftRoom", null);
            return true;
        }
        if (s_room == null || s_state != ClientState.Joined)
        {
            UnityEngine.Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionStateDetailed);
            return false;
        }
        s_state = ClientState.Leaving;
        Server.Enqueue(false, () =>
        {
            if (s_offlineMode || s_state != ClientState.Leaving || s_room == null)
            {
                return;
            }
            Server.RemovePlayer(s_room, s_player);
            s_room = null;
            s_player.ChangeLocalID(-1);
            CleanupInstantiated();
            s_state = ClientState.ConnectedToMaster;
            Server.SendMonoMessage("OnLeftRoom");
            Server.SendMonoMessage("OnConnectedToMaster");
        });
        return true;
    }

    /// <summary>The master client hands the role to another player of the room: OnMasterClientSwitched.</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (s_room == null || masterClientPlayer == null || !isMasterClient)
        {
            return false;
        }
        if (s_room.GetPlayer(masterClientPlayer.ID) == null)
        {
            return false;
        }
        if (s_room.MasterClientId == masterClientPlayer.ID)
        {
            return true;
        }
        s_room.MasterClientId = masterClientPlayer.ID;
        Server.Enqueue(s_offlineMode, null, "OnMasterClientSwitched", new object[] { masterClientPlayer });
        return true;
    }

    /// <summary>Looks up users by UserId among the clients of this process: OnUpdatedFriendList follows and
    /// Friends holds one FriendInfo per id (online, and the room it is in).</summary>
    public static bool FindFriends(string[] friendsToFind)
    {
        if (s_offlineMode || (s_state != ClientState.ConnectedToMaster && s_state != ClientState.JoinedLobby))
        {
            return false;
        }
        if (friendsToFind == null || friendsToFind.Length == 0)
        {
            return false;
        }
        string[] ids = (string[])friendsToFind.Clone();
        Server.Enqueue(false, () =>
        {
            List<FriendInfo> list = new List<FriendInfo>();
            for (int i = 0; i < ids.Length; i++)
            {
                FriendInfo info = new FriendInfo();
                info.UserId = ids[i];
                string roomName;
                info.IsOnline = Server.FindUser(ids[i], out roomName);
                info.Room = roomName;
                list.Add(info);
            }
            Friends = list;
            Server.SendMonoMessage("OnUpdatedFriendList");
        });
        return true;
    }

    /// <summary>Instantiates the prefab from Resources for everyone in the room: its PhotonViews get new view
    /// ids owned by the local player and the data, and its MonoBehaviours get OnPhotonInstantiate.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!connected || !inRoom)
        {
            UnityEngine.Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
            return null;
        }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            UnityEngine.Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length == 0)
        {
            UnityEngine.Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
            return null;
        }
        int[] viewIDs = new int[prefabViews.Length];
        for (int i = 0; i < viewIDs.Length; i++)
        {
            viewIDs[i] = AllocateViewID(s_player.ID);
        }

        // The ids and data are put on the prefab's views while it is cloned, so that the clone's Awake sees them.
        PhotonView.State[] saved = new PhotonView.State[prefabViews.Length];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            saved[i] = prefabViews[i].Capture();
            prefabViews[i].PrepareForInstantiation(viewIDs[i], s_player.ID, viewIDs[0], group, data);
        }
        GameObject go;
        try
        {
            go = Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < prefabViews.Length; i++)
            {
                prefabViews[i].Restore(saved[i]);
            }
        }

        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < viewIDs.Length; i++)
        {
            views[i].PrepareForInstantiation(viewIDs[i], s_player.ID, viewIDs[0], group, data);
            Server.RegisterView(views[i]);
        }
        s_instantiated.Add(go);

        PhotonMessageInfo info = new PhotonMessageInfo(s_player, ServerTimestamp, null);
        Server.SendMessageTo(go, "OnPhotonInstantiate", info, true);
        return go;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null)
        {
            Destroy(targetView.gameObject);
        }
    }

    /// <summary>Destroys a networked object (its owner or the master client may) and frees its view ids.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
        {
            return;
        }
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view != null && !view.isMine && !isMasterClient)
        {
            UnityEngine.Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view);
            return;
        }
        foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true))
        {
            Server.UnregisterView(v, v.viewID);
        }
        s_instantiated.Remove(targetGo);
        Object.Destroy(targetGo);
    }

    internal static int AllocateSceneViewID()
    {
        return AllocateViewID(0);
    }

    internal static int AllocateViewID(int ownerId)
    {
        if (ownerId < 0)
        {
            ownerId = 0;
        }
        for (int attempt = 1; attempt < MAX_VIEW_IDS; attempt++)
        {
            int sub;
            if (ownerId == 0)
            {
                s_lastUsedSceneViewId = (s_lastUsedSceneViewId % (MAX_VIEW_IDS - 1)) + 1;
                sub = s_lastUsedSceneViewId;
            }
            else
            {
                s_lastUsedViewSubId = (s_lastUsedViewSubId % (MAX_VIEW_IDS - 1)) + 1;
                sub = s_lastUsedViewSubId;
            }
            int id = ownerId * MAX_VIEW_IDS + sub;
            if (!Server.IsViewIdInUse(id))
            {
                return id;
            }
        }
        throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of subIds, as all viewIDs are used.", ownerId));
    }

    // ---- RPCs ----

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer player, object[] parameters)
    {
        if (!connected)
        {
            UnityEngine.Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (s_room == null)
        {
            UnityEngine.Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        if (view.viewID == 0)
        {
            // A scene view: the editor would have given it an id.
            view.viewID = AllocateSceneViewID();
        }
        bool local;
        if (player != null)
        {
            local = player.IsLocal || player.ID == s_player.ID;
        }
        else
        {
            switch (target)
            {
                case PhotonTargets.All:
                case PhotonTargets.AllBuffered:
                case PhotonTargets.AllViaServer:
                case PhotonTargets.AllBufferedViaServer:
                    local = true;
                    break;
                case PhotonTargets.MasterClient:
                    local = isMasterClient;
                    break;
                default:
                    // Others: the other players of the room are in other processes.
                    local = false;
                    break;
            }
        }
        // The RPC runs at once and only here. PUN would also send it to the other targeted
        // players, keep the Buffered kinds on the server for later joiners, and run the ViaServer
        // kinds locally only when the server echoes them back. A call targeted at a remote player
        // does nothing.
        if (local)
        {
            Server.ExecuteRpc(view, methodName, parameters, s_player);
        }
    }

    // ---- internals ----

    /// <summary>Back to a fresh client and an empty server (for tests: no rooms, nothing queued, disconnected).</summary>
    internal static void ResetState()
    {
        Server.ClearPending();
        Server.Rooms.Clear();
        s_offlineMode = false;
        s_state = ClientState.PeerCreated;
        s_room = null;
        s_lobby = TypedLobby.Default;
        s_insideLobby = false;
        s_player.ChangeLocalID(-1);
        s_player.UserId = null;
        s_player.SetNickNameFromServer(string.Empty);
        s_player.CustomProperties.Clear();
        s_sendRate = 20;
        s_sendRateOnSerialize = 10;
        s_isMessageQueueRunning = true;
        s_serverSettings = null;
        s_instantiated.Clear();
        AuthValues = null;
        Friends = new List<FriendInfo>();
        gameVersion = null;
    }

    private static bool CanCallMasterOperation(string operation)
    {
        if (s_state != ClientState.ConnectedToMaster && s_state != ClientState.JoinedLobby)
        {
            UnityEngine.Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + s_state);
            return false;
        }
        return true;
    }

    private static void EnterRoom(Room target)
    {
        s_insideLobby = false;
        Server.AddPlayer(target, s_player);
        s_room = target;
        s_state = ClientState.Joined;
    }

    private static void EnterOfflineRoom(string roomName, RoomOptions roomOptions, bool createdRoom)
    {
        Room offlineRoom = new Room(string.IsNullOrEmpty(roomName) ? "offline room" : roomName, roomOptions, null, true);
        Server.AddPlayer(offlineRoom, s_player);
        s_room = offlineRoom;
        if (createdRoom)
        {
            Server.Enqueue(true, null, "OnCreatedRoom", null);
        }
        Server.Enqueue(true, null, "OnJoinedRoom", null);
    }

    /// <summary>The objects instantiated over the network go with the room when it is left.</summary>
    private static void CleanupInstantiated()
    {
        List<GameObject> objects = new List<GameObject>(s_instantiated);
        s_instantiated.Clear();
        for (int i = 0; i < objects.Count; i++)
        {
            GameObject go = objects[i];
            if (go == null)
            {
                continue;
            }
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
            {
                Server.UnregisterView(v, v.viewID);
            }
            Object.Destroy(go);
        }
    }
}
