/*
 * Joins the Photon room named by ActiveRoomState and waits for PUN's callbacks. A successful join
 * connects voice when online, tells ActiveRoomState the room was entered, and sets a flag that the
 * next update turns into a switch to SuccessState. A failed join force-quits the local player and
 * fills ErrorState with the localized title, the server message and the error code. It then fades
 * the camera in and quits to the main menu.
 */
using UnityEngine;
using System.Collections;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using RALRENOR.UI.Controllers;
using RALRENOR.UI;

namespace RALRENOR.GameStates
{
    public class JoiningRoomState : GameState
    {
        public GameState SuccessState;
        public ErrorState ErrorState;

        private bool m_hasJoinedRoom;
        private bool m_hasFailedToJoinRoom;

        protected override void _onEnterState()
        {
            // Both flags are reset so that a result from a previous visit cannot trigger a switch
            // on this entry.
            m_hasJoinedRoom = false;
            m_hasFailedToJoinRoom = false;

            PhotonNetwork.JoinRoom(ActiveRoomState.Instance.Room.Name);
        }

        protected override void _onUpdateState(float delta)
        {
            if (m_hasJoinedRoom && SuccessState != null)
            {
                ParentState.SwitchState(SuccessState);
            }
            else
            if (m_hasFailedToJoinRoom && ErrorState != null)
            {
                ParentState.SwitchState(ErrorState);
            }
        }

        protected override void _onExitState()
        {
        }

        public void OnJoinedRoom()
        {
            Debug.Log("#photon# Joined room");

            if (!PhotonNetwork.offlineMode)
            {
                PhotonVoiceNetwork.Connect();
            }

            ActiveRoomState.Instance.OnEnteredRoom();
            m_hasJoinedRoom = true;
        }

        public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            Debug.Log("#photon# Error joining room");
            m_hasJoinedRoom = false;

            Debug.Log("#photon# JoiningRoomState OnPhotonJoinRoomFailed() was called by PUN");

            Player.LocalPlayer.ForceQuit();

            this.ErrorState.SetTitle(I2.Loc.LocalizationManager.GetTranslation("MNU_FailedToJoinRoom"));
            // codeAndMsg holds the error code at index 0 and the message at index 1.
            this.ErrorState.SetMessage(codeAndMsg[1].ToString() + "\n\n" + I2.Loc.LocalizationManager.GetTranslation("MNU_ErrorCode") + codeAndMsg[0].ToString());

            ErrorState.LogError = true;
            BootstrapMainUI.Instance.CameraRig.FadeIn(0.5f);
            ActiveRoomState.Instance.QuitToMainMenu();
        }
    }
}
