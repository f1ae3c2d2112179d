// Stand-in for Photon PUN (classic 1.x): Photon.MonoBehaviour (gives the photonView) and
// Photon.PunBehaviour (PUN's callbacks as virtual methods, called by message name).
using ExitGames.Client.Photon;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView m_photonViewCache;

        public PhotonView photonView
        {
            get
            {
                if (m_photonViewCache == null)
                {
                    m_photonViewCache = PhotonView.Get(this);
                }
                return m_photonViewCache;
            }
        }
    }

    /// <summary>
    /// Only some PUN 1.x callbacks are declared here; PUN's PunBehaviour also has
    /// OnConnectedToPhoton, OnPhotonPlayerDisconnected, OnLeftLobby, OnFailedToConnectToPhoton and
    /// more.
    /// </summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
        }

        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnDisconnectedFromPhoton()
        {
        }

        public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
        {
        }

        public virtual void OnReceivedRoomListUpdate()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
        }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
        }

        public virtual void OnUpdatedFriendList()
        {
        }
    }
}
