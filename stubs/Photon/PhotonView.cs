// Stand-in for Photon PUN (classic 1.x): PhotonView, the networked identity of a GameObject. RPCs are
// delivered in this process: targets that include the local player run the [PunRPC] method at once.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    // Public so that cloning the prefab copies them (PhotonNetwork.Instantiate sets them on the prefab while
    // it is cloned, so the clone's Awake sees its id, owner and data).
    public int viewIdField;
    public int ownerId;
    public int CreatorActorNr;
    public byte group;
    public int instantiationId;
    public object[] instantiationDataField;
    public bool isRuntimeInstantiated;

    private bool m_didAwake;
    private int m_registeredId;

    internal struct State
    {
        public int ViewId;
        public int OwnerId;
        public int CreatorActorNr;
        public byte Group;
        public int InstantiationId;
        public object[] Data;
        public bool Runtime;
    }

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            if (m_registeredId != 0)
            {
                PhotonNetwork.Server.UnregisterView(this, m_registeredId);
                m_registeredId = 0;
            }
            viewIdField = value;
            if (m_didAwake && value != 0)
            {
                Register();
            }
        }
    }

    public object[] instantiationData
    {
        get { return instantiationDataField; }
        set { instantiationDataField = value; }
    }

    public bool isSceneView
    {
        get { return CreatorActorNr == 0; }
    }

    /// <summary>The owner when it is in the room (null for a scene view).</summary>
    public PhotonPlayer owner
    {
        get { return ownerId == 0 ? null : PhotonPlayer.Find(ownerId); }
    }

    public bool isOwnerActive
    {
        get { return ownerId != 0 && owner != null; }
    }

    /// <summary>Controlled by this client: its owner is the local player, or the view has no owner in the
    /// room (a scene view) and this client is the master.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    protected internal void Awake()
    {
        m_didAwake = true;
        if (viewIdField != 0)
        {
            Register();
        }
    }

    protected internal void OnDestroy()
    {
        if (m_registeredId != 0)
        {
            PhotonNetwork.Server.UnregisterView(this, m_registeredId);
            m_registeredId = 0;
        }
    }

    private void Register()
    {
        m_registeredId = viewIdField;
        PhotonNetwork.Server.RegisterView(this);
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        TransferOwnership(newOwner == null ? 0 : newOwner.ID);
    }

    public void TransferOwnership(int newOwnerId)
    {
        ownerId = newOwnerId;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, PhotonTargets.All, targetPlayer, parameters);
    }

    public static PhotonView Get(Component component)
    {
        return component == null ? null : component.GetComponent<PhotonView>();
    }

    internal State Capture()
    {
        return new State
        {
            ViewId = viewIdField,
            OwnerId = ownerId,
            CreatorActorNr = CreatorActorNr,
            Group = group,
            InstantiationId = instantiationId,
            Data = instantiationDataField,
            Runtime = isRuntimeInstantiated
        };
    }

    internal void Restore(State state)
    {
        viewIdField = state.ViewId;
        ownerId = state.OwnerId;
        CreatorActorNr = state.CreatorActorNr;
        group = state.Group;
        instantiationId = state.InstantiationId;
        instantiationDataField = state.Data;
        isRuntimeInstantiated = state.Runtime;
    }

    internal void PrepareForInstantiation(int id, int owner, int instantiation, byte viewGroup, object[] data)
    {
        viewIdField = id;
        ownerId = owner;
        CreatorActorNr = owner;
        group = viewGroup;
        instantiationId = instantiation;
        instantiationDataField = data;
        isRuntimeInstantiated = true;
    }

    public override string ToString()
    {
        return string.Format("View {0} on {1} {2}", viewID, gameObject != null ? gameObject.name : "GO==null", isSceneView ? "(scene)" : string.Empty);
    }
}
