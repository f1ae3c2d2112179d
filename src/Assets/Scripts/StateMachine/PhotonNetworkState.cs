/*
 * Abstract base for game states that react to network connection events: subclasses must handle
 * disconnects and connection failures, while the master, lobby join and lobby leave callbacks do
 * nothing by default.
 */
using UnityEngine;
using Utilities;
using Sirenix.OdinInspector;

namespace RALRENOR.GameStates
{
	public abstract class PhotonNetworkState : GameState
	{
		[RequiredAttribute]
		public ErrorState ErrorState;
		[RequiredAttribute]
		public InRealmState InRealmState;

		public bool ErrorStateSet { get; set; }
		protected DisconnectCause DisconnectCause { get; set; }

		protected override void _onExitState()
		{
			// Cleared on every exit so the next entry does not start with a stale error flag.
			ErrorStateSet = false;
		}

		public abstract void OnConnectionFail(DisconnectCause cause);
		public abstract void OnDisconnectedFromPhoton();
		public abstract void OnFailedToConnectToPhoton(DisconnectCause cause);
		public virtual void OnConnectedToMaster()
		{

		}
		public virtual void OnJoinedLobby()
		{

		}
		public virtual void OnLeftLobby()
		{
		}
    }
}
