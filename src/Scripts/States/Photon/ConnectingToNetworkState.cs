/*
 * Connects to Photon when this state is entered and waits until the connection is usable before
 * moving on. On entry it configures PUN and then does one of two things: if a connection already
 * exists it goes straight towards SuccessState, otherwise it starts ConnectUsingSettings and
 * pushes a connect menu page. PUN callbacks set or clear m_isConnected. Each update switches to
 * SuccessState only once that flag is set and MinimumTimeInState has passed. Failure callbacks
 * fill in ErrorState's title and message and switch to it, and the shared ErrorStateSet flag stops
 * a second switch.
 */
using UnityEngine;
using I2.Loc;
using RALRENOR.UI.Controllers;
using RALRENOR.UI;
using RALRENOR.OptNet;

namespace RALRENOR.GameStates {
	
	public class ConnectingToNetworkState : PhotonNetworkState {

		public GameState SuccessState;
		public GameState ReturnState;
		/// <summary>
		/// Seconds the state lasts at minimum, so the connect page stays up briefly even when the
		/// connection is instant.
		/// </summary>
		public float MinimumTimeInState = 1.0f;
		public ConnectToNetworkMenuController ControllerPrefab;

		private bool m_isConnected;
		private ConnectToNetworkMenuController m_controller;
		private float m_minimumTimer;

		protected override void _onEnterState() {
			PhotonNetwork.offlineMode = false;
			PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
			// A fresh random GUID is used as the player name on every entry into this state.
			PhotonNetwork.playerName = System.Guid.NewGuid().ToString();
			PhotonNetwork.sendRate = 40;
			// The timer is reset before _connect because the already-connected path sets it to
			// MinimumTimeInState. Resetting it afterwards would make that path wait the full time.
			m_minimumTimer = 0.0f;
			_connect();
		}

		protected override void _onExitState() {
			base._onExitState();
			m_isConnected = false;
		}

		protected override void _onUpdateState(float delta) {
			// Accumulates Time.deltaTime, not the delta parameter.
			m_minimumTimer += Time.deltaTime;
			// Example with MinimumTimeInState 1.0: a connection at 0.3 s switches at about 1.0 s,
			// while a connection at 2 s switches on that same frame. If SuccessState is null, this
			// never leaves.
			if (m_minimumTimer >= MinimumTimeInState && m_isConnected && SuccessState != null) {
				ParentState.SwitchState( SuccessState );

				//remove the connect menu if it exists
				if (m_controller != null) {
					// m_controller is only assigned when _connect pushed the connect page, so only
					// then is there a page of ours to pop.
					MainUI.Instance.PaperScroll.PopPage(false);
				}
			}
		}

		private void _connect() {
			// If photon is already connected for any reason then go straight to success state
			if (PhotonNetwork.connected) {
				Debug.Log( "#photon# Already connected to photon" );
				m_isConnected = true;
				// Filling the timer lets the next update switch to SuccessState at once.
				m_minimumTimer = MinimumTimeInState;
			} else {
				NetManager.Instance.Telemetry = new S3Telemetry();
				PhotonNetwork.AuthValues = new AuthenticationValues();
				// The user id must be set before ConnectUsingSettings so it is part of this
				// connection attempt.
				PhotonNetwork.AuthValues.UserId = Player.LocalPlayer.PlayerGUID;

				PhotonNetwork.ConnectUsingSettings(BootstrapMainUI.Instance.GameVersion);
				m_controller = Instantiate( ControllerPrefab );
				m_controller.AddEventHandler( ConnectToNetworkMenuController.Event.BackButtonPressed, _onBackButtonPressed );
				Debug.Log("#photon# Attempting to connect to photon");
				MainUI.Instance.PaperScroll.PushPage(m_controller);
			}
		}

		private void _onBackButtonPressed( Controller source ) {
			// When this state's object is inactive, the state is not switched; the connect page is
			// popped only if it is still the top page.
			if (! gameObject.activeInHierarchy) {
				Controller page = MainUI.Instance.PaperScroll.PeekPage();
				if (page != null && page == m_controller) {
					MainUI.Instance.PaperScroll.PopPage(true);
				}
				return;
			}

			ParentState.SwitchState( ReturnState );
			MainUI.Instance.PaperScroll.PopPage(true);
		}

		public override void OnConnectedToMaster() {
			// While FriendStatus is set, the master-server callback does not mark the state
			// connected. OnJoinedLobby still can.
			if(BootstrapMainUI.Instance.FriendStatus != null) {
				return;
			}
			if (!PhotonNetwork.offlineMode) {
				Debug.Log( "#photon# ConnectingToNetworkState OnConnectedToMaster() was called by PUN" );
				m_isConnected = true;
			}
			else
			{
				Debug.Log( "#photon# ConnectingToNetworkState OnConnectedToMaster() was called by PUN for OFFLINEMODE" );
			}
		}

		public override void OnJoinedLobby() {
			Debug.Log( "#photon# ConnectingToNetworkState OnJoinedLobby() was called by PUN" );
			m_isConnected = true;
		}

		public override void OnLeftLobby () {
			Debug.Log( "#photon# ConnectingToNetworkState OnLeftLobby() was called by PUN" );
			m_isConnected = false;

			// Leaving the lobby is treated as a network error and routes to ErrorState.
			ErrorState.SetTitle( LocalizationManager.GetTranslation("MNU_NetworkError") );
			ErrorState.SetMessage( LocalizationManager.GetTranslation("MNU_DisconnectStatus") );
			ParentState.SwitchState( ErrorState );
			MainUI.Instance.PaperScroll.PopPage(true);
		}

		public override void OnConnectionFail(DisconnectCause cause) {
			ErrorState.SetTitle( LocalizationManager.GetTranslation("MNU_DisconnectedFromServer") );
			// Only the error text is prepared here; the switch to ErrorState is done by
			// OnDisconnectedFromPhoton.
			ErrorState.SetMessage( LocalizationManager.GetTranslation("MNU_DisconnectMessage") + "\n\n" + cause.ToString() );
		}

		public override void OnDisconnectedFromPhoton() {
			// ErrorStateSet is shared with OnFailedToConnectToPhoton, so whichever of the two runs
			// first does the switch and the other returns.
			if (ErrorStateSet) {
				return;
			}
			ErrorStateSet = true;
			Debug.Log( "#photon# ConnectingToNetworkState OnDisconnectedFromPhoton() was called by PUN" );
			InRealmState.SwitchState( ErrorState );
			MainUI.Instance.PaperScroll.PopPage(true);
		}

		public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
			if (ErrorStateSet) {
				return;
			}
			Debug.Log( "#photon# ConnectingToNetworkState OnFailedToConnecToPhoton() was called by PUN" );
			ErrorState.SetTitle( LocalizationManager.GetTranslation("MNU_NetworkError") );
			ErrorState.SetMessage( LocalizationManager.GetTranslation("MNU_UnableToConnectToServer") + "\n\n" + cause.ToString() );
			ErrorStateSet = true;
			InRealmState.SwitchState( ErrorState );
			// Unlike the other error paths, this clears every page but one without the pop
			// animation flag.
			MainUI.Instance.PaperScroll.PopAllButOnePage(false);
		}
	}

}
