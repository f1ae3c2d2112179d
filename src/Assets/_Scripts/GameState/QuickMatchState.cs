using Photon;
using System.Collections.Generic;
using System;
using RALRENOR;
using RALRENOR.UI.Controllers;
using RALRENOR.UI;
using UnityEngine;
using RALRENOR.Maps;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.GameModes;

public class QuickMatchState : GameState
{
    [Header("Relaxation Rules")]
    public int TimeToRelax = 5;
    public int RatingDeviationIncrement = 1;
    public int NumRelaxesBeforeButtons = 5;
    public int MaxNumRelaxes = 5;
    public int MaxNumPlayers = 8;
    public QuickMatchMenuController ControllerPrefab = null;
    public GameState ReturnState = null;
    public GameState CreateOrJoinRoomState = null;
    public AnimationCurve RatingIncrementation;
    public FactionInfoList FactionInfoList = null;

    bool m_AllowQueues = true;

    QuickMatchMenuController m_controller = null;
    bool m_hasJoinedRoom = false;
    int m_MPRatingDeviation = 0;
    int m_numberOfPlayersDeviation = 0;
    int m_findRoomAttempts = 0;
    float m_timer = 0;
    Room m_remoteRoom;

    protected override void _onEnterState()
    {
        if (m_controller == null)
        {
            m_controller = Instantiate(ControllerPrefab);
            m_controller.AddEventHandler(QuickMatchMenuController.Event.BackButtonPressed, _onBackButtonPressed);
            m_controller.AddEventHandler(QuickMatchMenuController.Event.AllowQueuesPressed, _onAllowQueuesPressed);
            m_controller.AddEventHandler(QuickMatchMenuController.Event.PlayAIPressed, _onPlayAIPressed);
            m_controller.AddEventHandler(QuickMatchMenuController.Event.ViewArenasPressed, _onViewArenasPressed);
        }

        m_hasJoinedRoom = false;
        m_MPRatingDeviation = 0; ;
        m_numberOfPlayersDeviation = 0;
        m_findRoomAttempts = 0;
        m_timer = 0;

        _resetFilterParams();

        m_AllowQueues = false;
        m_controller.SetNoQueue( m_AllowQueues);

        m_controller.HideButtons();
        base._onEnterState();
        MainUI.Instance.PaperScroll.PushPage(m_controller);

        _startSearch();

        Telemetry.Instance.BeginEvent("quick_match_time_to_find", new Dictionary<string, object>() { { "quick_match_time_to_find", System.DateTime.Now}, {"outcome","unknown"}, { "allow_queues", false } });
    }

    protected override void _onExitState()
    {
        TelemetryHelper.SetDuration("quick_match_time_to_find", System.DateTime.Now);
        Telemetry.Instance.EndEvent("quick_match_time_to_find");
    }

    void _onBackButtonPressed(Controller source)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Telemetry.Instance.SetParam("outcome", "back_pressed");

        ParentState.SwitchState(ReturnState);
        MainUI.Instance.PaperScroll.PopPage(true);
    }

    void _onAllowQueuesPressed(Controller source)
    {
        m_AllowQueues = !m_AllowQueues;
        Telemetry.Instance.SetParam("allow_queues", m_AllowQueues);
        _resetFilterParams();
        _setNumberOfPlayersDeviation();
        _startSearch();
    }

    void _setNumberOfPlayersDeviation()
    {
        m_numberOfPlayersDeviation = m_AllowQueues ? (MaxNumPlayers - 1) : 0;
    }

    void _onPlayAIPressed(Controller source)
    {
        m_hasJoinedRoom = true;

        string roomName = RALRENOR.Room.GetRandomRoomName();
        var faction = FactionInfoList.GetRandomFactionMap(Faction.Invalid, Faction.Invalid, false);
        var aiFaction = FactionInfoList.GetRandomFactionMap(Faction.Invalid, Faction.Invalid, false);

        Telemetry.Instance.SetParam("outcome", "play_ai");

        RoomCreationOptions options = new RoomCreationOptions(roomName, faction.Faction, GoogleSheetDatabase.ActiveStatVersion, CreateRoomController.eArenaType.Public);

        InRealmState inRealmState = ParentState as InRealmState;
        
        if (inRealmState != null)
        {
            inRealmState.SwitchToActiveRoomState( new RALRENOR.Room(options), new VersusMatchSettings(0.5f, aiFaction.Faction, true));
        }
    }

    void _onViewArenasPressed(Controller source)
    {
        Telemetry.Instance.SetParam("outcome", "view_arenas");

        ParentState.SwitchState(CreateOrJoinRoomState);
        MainUI.Instance.PaperScroll.PopPage(false);
    }

    public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("#photon# Error creating room");
    }

    public void OnCreatedRoom()
    {
        Debug.Log("#photon# Entered room");
    }

    protected override void _onUpdateState(float delta)
    {
        m_timer += delta;

        if(m_timer > TimeToRelax)
        {
            m_timer = 0;
            _relaxFilter();
        }

        _checkJoinedRoom();
    }

    void _checkJoinedRoom()
    {
        if (m_hasJoinedRoom && (!m_controller.MyScroll.ChangingPages))
        {
            InRealmState inRealmState = ParentState as InRealmState;

            if (inRealmState != null)
            {
                int mpRating = (int)m_remoteRoom.CustomProperties["C0"];
                int numPlayers = (int)m_remoteRoom.CustomProperties["C1"];
                Debug.Log("#MM# Found Room " + m_remoteRoom.Name + "with MPRating: " + mpRating + " and " + numPlayers + " in queue.");
                RALRENOR.Room room = new RALRENOR.Room(new RoomCreationOptions(m_remoteRoom.Name, (Faction)m_remoteRoom.CustomProperties["map"]));
                inRealmState.SwitchToActiveRoomState(room, new VersusMatchSettings(0.5f), true, false, true);
            }
        }
    }

    void _resetFilterParams()
    {
        m_findRoomAttempts = 0;
        _resetMPRating();
        m_numberOfPlayersDeviation = 0;
        m_timer = 0;
    }

    void _relaxFilter()
    {
        if (m_findRoomAttempts >= NumRelaxesBeforeButtons)
        {
            m_controller.ShowButtons();
        }

        _setRatingDeviationFromCurve();

        Debug.Log("#MM# Relaxing Rating Deviation to +/- " + m_MPRatingDeviation);

        if (m_findRoomAttempts >= MaxNumRelaxes)
        {
            Debug.Log("#MM# Room Attempts reach max: " + m_findRoomAttempts);
        }

        _startSearch();
    }

    void _setRatingDeviationFromCurve()
    {
        float t = (float)m_findRoomAttempts / (float)MaxNumRelaxes;
        int inc = (int)RatingIncrementation.Evaluate(t);
        m_MPRatingDeviation = inc;

        Debug.Log("#MM# Setting curve deviation t: " + t + ", attempts: " + m_findRoomAttempts + ", inc: " + inc);
    }
    void _resetMPRating()
    {
        m_MPRatingDeviation = 0;
        Debug.Log("#MM# Resetting Rating Deviation to " + m_MPRatingDeviation);
    }

    void _startSearch()
    {
        var lobbyName = BootstrapMainUI.DefaultLobbyName;
        DebugCommands.LastUsedLobby = lobbyName;
        var lobbyToJoin = new TypedLobby(lobbyName, LobbyType.SqlLobby);

        int myMPRating = PlayerProfile.CurrentPlayer.MPRating;

        int minRating = myMPRating - m_MPRatingDeviation;
        int maxRating = myMPRating + m_MPRatingDeviation;

        string lobbyFilter = "C1 <= " + (1 + m_numberOfPlayersDeviation);
        lobbyFilter += " AND  (C0  = " + myMPRating + " OR C0 BETWEEN " + minRating + " AND " + maxRating + ")";
        lobbyFilter += " AND C2 = " + GoogleSheetDatabase.ActiveStatVersion;
        Debug.Log("#MM# Lobby Filter = " + lobbyFilter);

        _setMessage();
        Debug.Log("#MM# Find Room Attempt Number: " + m_findRoomAttempts);
        PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, lobbyToJoin, lobbyFilter);
        m_findRoomAttempts++;
    }

    void _setMessage()
    {
        // Get quick match message change code
        string inc = "MNU_MM_RatingExpansion_" + m_findRoomAttempts.ToString();
        string message = "";

        if(m_AllowQueues == true)
        {
            message += I2.Loc.LocalizationManager.GetTranslation("MNU_MM_MoreThanOnePlayer") + "\n";
        }

        message += I2.Loc.LocalizationManager.GetTranslation(inc);
        m_controller.SetMessage(message);
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("#photon# Error joining room");
        m_hasJoinedRoom = false;
    }

    public void OnJoinedRoom()
    {
        if(m_hasJoinedRoom == true)
        {
            return;
        }

        Debug.Log("#photon# Joined room");

        // Needed incase we are sitting in the lobby
        if (!PhotonNetwork.offlineMode)
        {
            PhotonVoiceNetwork.Connect();
        }

        m_hasJoinedRoom = true;

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        InRealmState inRealmState = ParentState as InRealmState;
        
        if (inRealmState != null)
        {
            PhotonNetwork.isMessageQueueRunning = false;
            m_remoteRoom = PhotonNetwork.room;

            int mpRating = (int)m_remoteRoom.CustomProperties["C0"];
            int numPlayers = (int)m_remoteRoom.CustomProperties["C1"];
            Debug.Log("#MM#Found Room " + m_remoteRoom.Name + "with MPRating: " + mpRating + " and " + numPlayers + " in queue.");

            Telemetry.Instance.SetParam("outcome", "success");

            RALRENOR.Room room = new RALRENOR.Room(new RoomCreationOptions(m_remoteRoom.Name, (Faction)m_remoteRoom.CustomProperties["map"]));
            inRealmState.SwitchToActiveRoomState(room, new VersusMatchSettings(0.5f), true, false, true);
        }
    }
}
