/*
 * Creates a Photon room named after the parent ActiveRoomState's room and reports success back to
 * that parent. Entering the state builds the room options and calls PhotonNetwork.CreateRoom. Each
 * time creation fails, PUN's failure callback retries with a random numeric suffix, and the suffix
 * range widens as failures pile up. The joined-room callback tells the parent room state it has
 * entered and sets a flag. The next update turns that flag into a switch to SuccessState, so the
 * change goes through the normal state queue rather than happening inside the network callback. A
 * join failure instead fills in ErrorState's text and quits to the main menu.
 */
using UnityEngine;
using System.Collections;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using System;

namespace RALRENOR.GameStates
{
    public class CreatingRoomState : GameState
    {
        public GameState SuccessState;
        public ErrorState ErrorState;

        private bool m_hasJoinedRoom;
        private ActiveRoomState m_activeRoomState;
        private string m_roomNameWithoutSuffix;

        private string m_roomName;
        private int m_timesFailedToCreate = 0;

        protected override void _onEnterState()
        {
            m_timesFailedToCreate = 0;
            // The cast assumes this state sits under an ActiveRoomState; under any other parent it
            // throws InvalidCastException here.
            m_activeRoomState = (ActiveRoomState)ParentState;
            m_hasJoinedRoom = false;

            m_roomName = m_activeRoomState.Room.Name;
            // The bare name is kept so that each retry builds its suffix on it, not on the name
            // from the previous attempt.
            m_roomNameWithoutSuffix = m_roomName;

            Debug.Log($"#photon# Attempting to create room {m_roomName}");
            _tryToCreateRoom();
        }

        void _tryToCreateRoom()
        {
            RoomOptions roomCreateOptions = new RoomOptions();

            // Only these keys are exposed to lobby listings and SQL lobby filters; "lb" and "idr"
            // can be read only from inside the room.
            roomCreateOptions.CustomRoomPropertiesForLobby = new string[] { "C0", "C1", "C2", "map" };
            roomCreateOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();

            Debug.Log("#photon# Creating a room of MPRating: " + PlayerProfile.CurrentPlayer.MPRating);
            roomCreateOptions.CustomRoomProperties.Add("C0", PlayerProfile.CurrentPlayer.MPRating);
            roomCreateOptions.CustomRoomProperties.Add("C1", 0);
            roomCreateOptions.CustomRoomProperties.Add("C2", GoogleSheetDatabase.ActiveStatVersion);

            var leaderboard = new Leaderboard();
            var leaderboardJSON = JsonUtility.ToJson(leaderboard);
            roomCreateOptions.CustomRoomProperties.Add("lb", leaderboardJSON);

            roomCreateOptions.CustomRoomProperties.Add("map", ActiveRoomState.Instance.Room.Map);
            // A 32-hex-digit id without hyphens ("N" format); InRoomState reads it back as the
            // telemetry session key.
            roomCreateOptions.CustomRoomProperties.Add("idr", Guid.NewGuid().ToString("N"));

            roomCreateOptions.MaxPlayers = 8;

            // Private arenas are hidden from lobby listings, so they can only be joined by name.
            if (ActiveRoomState.Instance.Room.ArenaType == CreateRoomController.eArenaType.Private)
            {
                roomCreateOptions.IsVisible = false;
            }

            String lobbyName = (m_activeRoomState.IsPracticeRoom ? BootstrapMainUI.DEFAULT_PRACTICE_LOBBY_NAME : BootstrapMainUI.DefaultLobbyName);

            DebugCommands.LastUsedLobby = lobbyName;
            TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.SqlLobby);
            PhotonNetwork.CreateRoom(m_roomName, roomCreateOptions, typedLobby);
        }

        protected override void _onUpdateState(float delta)
        {
            if (m_hasJoinedRoom)
            {
                GameState nextState = SuccessState;
                if (nextState != null)
                {
                    ParentState.SwitchState(nextState);
                }
            }
        }

        protected override void _onExitState()
        {
        }

        public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            // The counter is reset only when the state is entered, so it counts every retry within
            // one creation attempt.
            m_timesFailedToCreate++;

            // If Failed to create more than 5 times, its probably because Room Code Range is too small.
            // Increase the range of allowed room codes
            int randomMax = 99;

            if (m_timesFailedToCreate > 15)
            {
                randomMax = 9999;
            }
            else
            if (m_timesFailedToCreate > 5)
            {
                randomMax = 999;
            }

            Debug.Log("#photon# Error creating room");
            // Random.Range with ints excludes the max, so suffixes run 1–98, then 1–998 from the
            // 6th failure and 1–9998 from the 16th; for example, "Arena" may become "Arena437" on
            // the 7th failure.
            m_roomName = m_roomNameWithoutSuffix + UnityEngine.Random.Range(1, randomMax);

            _tryToCreateRoom();
        }

        public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            Debug.Log("#photon# Error creating room");
            Debug.Log("#photon# CreatingRoomState OnPhotonJoinRoomFailed() was called by PUN");

            Player.LocalPlayer.ForceQuit();

            this.ErrorState.SetTitle(I2.Loc.LocalizationManager.GetTranslation("MNU_FailedToJoinRoom"));
            this.ErrorState.SetMessage(codeAndMsg[1].ToString() + "\n\n" + I2.Loc.LocalizationManager.GetTranslation("MNU_ErrorCode") + codeAndMsg[0].ToString());

            ErrorState.LogError = true;
            BootstrapMainUI.Instance.CameraRig.FadeIn(0.5f);
            ActiveRoomState.Instance.QuitToMainMenu();
        }

        public void OnCreatedRoom()
        {
            Debug.Log("#photon# Entered room");
        }

        public void OnJoinedRoom()
        {
            Debug.Log("#photon# Joined room");

            if (!PhotonNetwork.offlineMode)
            {
                PhotonVoiceNetwork.Connect();
            }

            m_activeRoomState.OnEnteredRoom();
            m_hasJoinedRoom = true;
        }
    }
}
