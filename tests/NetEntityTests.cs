// Heartbeat replication (master send, client delay smoothing, late joiners), networked entities (prefab
// table, net id ranges, pools, removal by the master), entity RPCs and state hooks, game event messages.
// The master and the client are played one after the other in this process: what the master's NetManager sends by
// CmdNetworkHeartbeat is tapped, then handed, as sent by the room's master, to a fresh NetManager on a client.
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Data;
using RALRENOR.Net;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class NetEntityTests
{
    // A net entity of the kind the game's units are: init data, RPCs and a replicated value.
    private class Totem : NetEntity
    {
        /// <summary>
        /// Charge is the replicated value: _onNetSerialize writes it on the master and
        /// _onNetDeserialize reads it on a client, so 17 set on the master reaches the copy.
        /// </summary>
        public int Charge;
        /// <summary>
        /// Filled from the init data as the entity is instantiated, on the master as well as on a
        /// client.
        /// </summary>
        private string m_spawnedBy;
        /// <summary>
        /// Every RPC received is recorded here. The master fills it too, since it plays back its
        /// own RPCs through its heartbeat.
        /// </summary>
        private readonly List<int> m_pulses = new List<int>();

        public string SpawnedBy { get { return m_spawnedBy; } }
        public List<int> Pulses { get { return m_pulses; } }

        public void Pulse(int strength)
        {
            // RPC 1 gets this entity's writer. The strength is written as a varint and then queued
            // by _sendRPC, not delivered at once. Negative values such as -40 come back intact.
            GameNetWriter writer = _getRPCWriter(1);
            writer.WriteVarInt(strength);
            _sendRPC(1);
        }

        protected override bool _onNetInstantiate(GameNetReader reader)
        {
            // Reads the god name that InitData wrote. Reads must mirror the writer's order and
            // types.
            m_spawnedBy = reader.ReadGodName();
            return true;
        }

        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            // The event id is not checked; Pulse is the only RPC this entity sends.
            m_pulses.Add(data.ReadVarInt());
            return true;
        }

        protected override bool _onNetSerialize(GameNetWriter writer)
        {
            writer.WriteVarInt(Charge);
            return true;
        }

        protected override bool _onNetDeserialize(GameNetReader reader)
        {
            Charge = reader.ReadVarInt();
            return true;
        }
    }

    // Stands for the other clients: records each heartbeat the master's NetManager sends.
    private class HeartbeatTap : MonoBehaviour
    {
        /// <summary>
        /// Each entry keeps the eight heartbeat arguments in order, so Deliver can hand an entry
        /// back unchanged as the RPC's parameter array.
        /// </summary>
        public readonly List<object[]> Sent = new List<object[]>();

        /// <summary>
        /// The method name matches the RPC that Deliver invokes. Living on the master NetManager's
        /// object, this method records each heartbeat as the other clients would receive it.
        /// </summary>
        [PunRPC]
        private void CmdNetworkHeartbeat(int number, int numCreates, byte[] creates, int numRpcs, byte[] rpcs, int numDestroys, byte[] destroys, byte[] state)
        {
            Sent.Add(new object[] { number, numCreates, creates, numRpcs, rpcs, numDestroys, destroys, state });
        }
    }

    private NetEntity m_totemPrefab;
    private NetEntity m_otherPrefab;

    public NetEntityTests()
    {
        Fresh();
    }

    private void Fresh()
    {
        // Fresh resets the fake Photon state, the engine and the net data pools. It clears the
        // NetManager.Instance singleton by reflection so the next NetManager made becomes the
        // instance; StartClient calls it again before building the client.
        PhotonNetwork.ResetState();
        Engine.Reset();
        NetData.CreatePools();
        typeof(NetManager).GetProperty("Instance").SetValue(null, null);
        m_otherPrefab = new GameObject("Zealot").AddComponent<Totem>();
        // The list below puts Zealot first, yet the tests expect Totem at prefab index 0.
        m_totemPrefab = new GameObject("Totem").AddComponent<Totem>();
    }

    private NetManager MakeNetManager(bool tapped)
    {
        var list = ScriptableObject.CreateInstance<NetEntityList>();
        list.EntityPrefabs = new[] { m_otherPrefab, m_totemPrefab };
        var go = new GameObject("NetManager");
        // The object is kept inactive while components are added, so NetManager's start-up runs
        // only once Entities and the tap are in place.
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        var netManager = go.AddComponent<NetManager>();
        netManager.Entities = list;
        if (tapped)
        {
            go.AddComponent<HeartbeatTap>();
        }
        go.SetActive(true);
        return netManager;
    }

    private NetManager StartMaster()
    {
        // Offline mode with a created room makes this process the room's master.
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("arena");
        return MakeNetManager(true);
    }

    private NetManager StartClient()
    {
        Fresh();
        PhotonNetwork.ConnectUsingSettings("test");
        Engine.RunFrames(2);
        // The room is created remotely by "host", so this process joins as a plain client and
        // "host" is the masterClient that Deliver sends as.
        PhotonNetwork.Server.CreateRemoteRoom("arena", new RoomOptions(), null, "host", "host-id");
        PhotonNetwork.JoinRoom("arena");
        Engine.RunFrames(2);
        NetManager netManager = MakeNetManager(false);
        Engine.Step();
        return netManager;
    }

    private static void Deliver(NetManager client, List<object[]> heartbeats)
    {
        foreach (object[] hb in heartbeats)
        {
            // Each recorded heartbeat is executed on the client's PhotonView as sent by the room's
            // master client.
            PhotonNetwork.Server.ExecuteRpc(client.photonView, "CmdNetworkHeartbeat", hb, PhotonNetwork.masterClient);
        }
    }

    private static GameNetWriter InitData(string god)
    {
        var writer = new GameNetWriter();
        writer.WriteGodName(god);
        return writer;
    }

    [Fact]
    public void MasterCreatesFromTheSortedTableAndItsDestroyRemovesTheEntity()
    {
        NetManager master = StartMaster();
        // Asking for two ids reserves both: the id returned here is 0, and the next request
        // returns netId + 2.
        int netId = master.AssignNetIdForServer(2);

        NetEntity totem = master.CreateNetEntity(m_totemPrefab, new Vector3(1f, 0f, 2f), Quaternion.identity, InitData("Odin"), netId);
        Engine.Step();
        Assert.Same(totem, master.GetEntityWithNetId(netId));
        Assert.Equal(0, totem.PrefabIndex);
        Assert.Equal(new Vector3(1f, 0f, 2f), totem.transform.position);
        Assert.Equal("Odin", ((Totem)totem).SpawnedBy);

        totem.DestroyOrReturnToPool();
        Engine.Step();

        // Ids are not handed back on removal. The next id is still 2, while the entity is gone and
        // the count is zero.
        Assert.Equal(netId + 2, master.AssignNetIdForServer(1));
        Assert.Null(master.GetEntityWithNetId(netId));
        Assert.Equal(0, master.GetNumEntities());
    }

    [Fact]
    public void NetIdRangesOfServerClientAndStaticEntitiesNeverMeet()
    {
        NetManager master = StartMaster();
        var statics = new GameObject("Statics").AddComponent<Totem>();

        // Server ids start at 0 and advance by the count asked for (0, then 5). Client ids start
        // at 1 << 29 = 536870912 (then +3). Static index 0 gets 1 << 30 = 1073741824.
        int server = master.AssignNetIdForServer(5);
        int nextServer = master.AssignNetIdForServer(1);
        int client = master.AssignNetIdForClient(3);
        int nextClient = master.AssignNetIdForClient(1);
        master.RegisterStaticEntity(statics, 0);

        Assert.Equal(new[] { 0, 5 }, new[] { server, nextServer });
        Assert.Equal(new[] { 1 << 29, (1 << 29) + 3 }, new[] { client, nextClient });
        Assert.Equal(1 << 30, statics.NetId);
        Assert.Same(statics, master.GetEntityWithNetId(1 << 30));
    }

    [Fact]
    public void UnlistedPrefabsAndRemovalByAClientAreRefused()
    {
        NetManager master = StartMaster();
        var stranger = new GameObject("Stranger").AddComponent<Totem>();
        NetEntity totem = master.CreateNetEntity(m_totemPrefab, Vector3.zero, Quaternion.identity, InitData("Odin"), 3);

        // A prefab missing from the table throws, and so does index 2 in a two-entry table.
        Exception unlisted = Record.Exception(() => master.CreateNetEntity(stranger, Vector3.zero, Quaternion.identity, null, 4));
        Exception unknownIndex = Record.Exception(() => master.GetPrefabAtIndex(2));
        // After the reset this process is no longer master, so RemoveEntity throws and the totem
        // stays registered under id 3.
        PhotonNetwork.ResetState();
        Exception byClient = Record.Exception(() => master.RemoveEntity(totem));

        Assert.NotNull(unlisted);
        Assert.NotNull(unknownIndex);
        Assert.NotNull(byClient);
        Assert.Same(totem, master.GetEntityWithNetId(3));
    }

    [Fact]
    public void PooledEntityGoesBackToItsPoolAndIsReused()
    {
        // Pools register by name for the whole process: a name of its own.
        string name = "Totem" + Guid.NewGuid().ToString("N");
        // The prefab takes the pool's name so that creating the entity draws from this pool.
        m_totemPrefab.gameObject.name = name;
        var poolGo = new GameObject(name);
        // The pool stays inactive until Prefab and InitialPoolSize are set. The frames after
        // StartMaster let it fill its one instance.
        poolGo.SetActive(false);
        var pool = poolGo.AddComponent<ObjectPool>();
        pool.Prefab = m_totemPrefab.gameObject;
        pool.InitialPoolSize = 1;
        poolGo.SetActive(true);
        NetManager master = StartMaster();
        Engine.RunFrames(3);

        NetEntity first = master.CreateNetEntity(m_totemPrefab, Vector3.zero, Quaternion.identity, InitData("Odin"), 1);
        first.DestroyOrReturnToPool();
        Engine.Step();
        // This is checked before the second create, which takes back and reuses this same object.
        bool kept = first != null && !first.gameObject.activeSelf;
        NetEntity second = master.CreateNetEntity(m_totemPrefab, Vector3.one, Quaternion.identity, InitData("Thor"), 2);

        Assert.True(first.IsFromPool());
        Assert.True(kept);
        // The reused object carries the new id 2, and id 1 no longer maps to anything.
        Assert.Same(first, second);
        Assert.Null(master.GetEntityWithNetId(1));
        Assert.Equal(2, second.NetId);
    }

    [Fact]
    public void EntityRpcIsPlayedBackThroughTheMastersOwnHeartbeat()
    {
        NetManager master = StartMaster();
        var totem = (Totem)master.CreateNetEntity(m_totemPrefab, Vector3.zero, Quaternion.identity, InitData("Odin"), 9);

        totem.Pulse(-40);
        totem.Pulse(300);
        // Pulses are queued, so none has arrived before frames run. The heartbeat then plays both
        // back in call order.
        int beforeHeartbeat = totem.Pulses.Count;
        Engine.RunFrames(8);

        Assert.Equal(0, beforeHeartbeat);
        Assert.Equal(new List<int> { -40, 300 }, totem.Pulses);
        Assert.NotEmpty(master.GetComponent<HeartbeatTap>().Sent);
    }

    [Fact]
    public void ClientReplaysTheMastersHeartbeatsAfterTheNetDelay()
    {
        NetManager master = StartMaster();
        List<object[]> sent = master.GetComponent<HeartbeatTap>().Sent;
        var totem = (Totem)master.CreateNetEntity(m_totemPrefab, new Vector3(0.5f, 0f, -1f), Quaternion.identity, InitData("Odin"), 4);
        totem.Pulse(8);
        Engine.RunFrames(8);
        totem.Charge = 17;
        Engine.RunFrames(5);
        // The heartbeats are split at the destroy. The first list covers the create, the pulse and
        // the Charge change; the second holds only what came after the destroy.
        var alive = new List<object[]>(sent);
        totem.DestroyOrReturnToPool();
        Engine.RunFrames(6);
        var destroyed = sent.GetRange(alive.Count, sent.Count - alive.Count);

        NetManager client = StartClient();
        Deliver(client, alive);
        Engine.Step();
        // One step after delivery the entity is still missing, because the client holds heartbeats
        // for its net delay. The 22 further frames let them replay.
        bool earlyCreate = client.GetEntityWithNetId(4) != null;
        Engine.RunFrames(22);
        var copy = (Totem)client.GetEntityWithNetId(4);

        Assert.False(earlyCreate);
        Assert.Equal("Odin", copy.SpawnedBy);
        Assert.Equal(new Vector3(0.5f, 0f, -1f), copy.transform.position);
        Assert.Equal(17, copy.Charge);
        Assert.Equal(new List<int> { 8 }, copy.Pulses);

        Deliver(client, destroyed);
        Engine.RunFrames(15);

        Assert.Null(client.GetEntityWithNetId(4));
        // A destroyed Unity object compares equal to null through Unity's overloaded ==, while
        // Assert.Null would still see the managed object.
        Assert.True(copy == null);
    }

    [Fact]
    public void LateJoinerGetsEveryEntityAtOnce()
    {
        NetManager master = StartMaster();
        master.CreateNetEntity(m_totemPrefab, Vector3.zero, Quaternion.identity, InitData("Odin"), 1);
        master.CreateNetEntity(m_otherPrefab, Vector3.zero, Quaternion.identity, InitData("Thor"), 2);
        master.RegisterStaticEntity(new GameObject("Statics").AddComponent<Totem>(), 0);
        var tap = master.GetComponent<HeartbeatTap>();

        // A player joining sends a heartbeat numbered -1. It creates the two dynamic entities, not
        // the static one. Only that beat is delivered, so the client builds both entities from it
        // alone.
        master.OnPlayerJoined(PhotonNetwork.player);
        var joinBeat = new List<object[]> { tap.Sent[tap.Sent.Count - 1] };
        NetManager client = StartClient();
        Deliver(client, joinBeat);

        Assert.Equal(-1, (int)joinBeat[0][0]);
        Assert.Equal(2, (int)joinBeat[0][1]);
        Assert.Equal("Odin", ((Totem)client.GetEntityWithNetId(1)).SpawnedBy);
        Assert.Equal("Thor", ((Totem)client.GetEntityWithNetId(2)).SpawnedBy);
        Assert.Equal(2, client.GetNumEntities());
    }

    [Fact]
    public void GameEventsReachTheClientsHandlersDecodedButNotTheMasters()
    {
        NetManager master = StartMaster();
        var events = new List<string>();
        var network = new GameObject("Network").AddComponent<NetworkManager>();
        master.RegisterStaticEntity(network, 1);
        // This master handler is never called: the events list ends with no "master" entry.
        network.RegisterStatusEffectHandler((id, index, add, type) => events.Add("master"));

        // The notifications travel in the master's heartbeats and reach the client's handlers
        // decoded in send order. Progress 0.5 arrives as 0.5, which is 50 after scaling and
        // rounding.
        network.NotifyClientsOfStatusEffectUpdate(77, 5, true, EntityType.Giant);
        network.NotifyClientsOfLevelDataUpdate(EntityType.Archer, 2, 0.5f);
        network.NotifyClientsOfUnitLeveledUp(EntityType.Lich, true);
        network.NotifyClientsOfAwardMP(12, 1, new Vector3(0f, 1f, 0f));
        Engine.RunFrames(8);
        var sent = new List<object[]>(master.GetComponent<HeartbeatTap>().Sent);

        NetManager client = StartClient();
        network = new GameObject("Network").AddComponent<NetworkManager>();
        // The client's NetworkManager takes the same static index 1 as the master's, and its
        // handlers are registered before delivery, so the game event messages land on it.
        client.RegisterStaticEntity(network, 1);
        network.RegisterStatusEffectHandler((id, index, add, type) => events.Add("status " + id + " " + index + " " + add + " " + type));
        network.RegisterLevelDataUpdate((type, level, progress) => events.Add("level " + type + " " + level + " " + Mathf.Round(progress * 100f)));
        network.RegisterUnitLeveledUpHandler((type, localGod) => events.Add("levelup " + type + " " + localGod));
        network.RegisterAwardManaHandler((mana, seat, pos) => events.Add("mana " + mana + " " + seat + " " + pos.y));
        Deliver(client, sent);
        Engine.RunFrames(40);

        Assert.Equal(new List<string>
        {
            "status 77 5 True Giant",
            "level Archer 2 50",
            "levelup Lich True",
            "mana 12 1 1",
        }, events);
    }
}
