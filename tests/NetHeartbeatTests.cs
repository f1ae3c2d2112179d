// Heartbeat replication (as far as built): heartbeats parse their creates, RPCs and destroys and hand them out by heartbeat delta;
// the client queue replays heartbeats in number order.
using System.Collections.Generic;
using System.IO;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class NetHeartbeatTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Engine.Reset and NetData.CreatePools run
    /// before every test and the pool counts asserted below do not carry over from one test to the
    /// next.
    /// </summary>
    public NetHeartbeatTests()
    {
        Engine.Reset();
        NetData.CreatePools();
    }

    // An RPC as NetManager.RPC writes it: size byte (patched), net id, event id, delta byte, payload.
    private static void WriteRpc(SeekableNetWriter w, int netId, byte eventId, byte delta, int payload)
    {
        // The size is measured from here, so it counts the size byte itself: RPC(7, 3, 51, -2) is
        // 5 bytes, one each for size, net id, event id, delta and payload, while net id 300 needs
        // a second var-int byte and makes its record 6.
        int start = w.Position;
        w.Write((byte)0);
        w.WriteVarInt(netId);
        w.Write(eventId);
        w.Write(delta);
        w.WriteVarInt(payload);
        int size = w.Position - start;
        // Seeking back rewrites only the placeholder byte; the seek to the end then puts the
        // writer after this record, so the next call appends to it rather than overwriting it.
        w.Seek(start, SeekOrigin.Begin);
        w.Write((byte)size);
        w.Seek(0, SeekOrigin.End);
    }

    /// <summary>
    /// Uses the same size-patched framing as WriteRpc, holding net id, prefab index and delta byte,
    /// then one zero byte; the size again counts its own byte.
    /// </summary>
    private static void WriteCreate(SeekableNetWriter w, int netId, int prefab, byte delta)
    {
        int start = w.Position;
        w.Write((byte)0);
        w.WriteVarInt(netId);
        w.WriteVarInt(prefab);
        w.Write(delta);
        w.Write((byte)0);
        int size = w.Position - start;
        w.Seek(start, SeekOrigin.Begin);
        w.Write((byte)size);
        w.Seek(0, SeekOrigin.End);
    }

    /// <summary>
    /// Builds a heartbeat with no events and no state data, for the queue test, where only the
    /// number matters.
    /// </summary>
    private static NetHeartbeat Heartbeat(int number)
    {
        var hb = new NetHeartbeat();
        hb.InitWithoutParsing(number, 0, null, 0, null, 0, null, null);
        return hb;
    }

    [Fact]
    public void EventsAreHandedOutOnceTheHeartbeatReachesTheirDelta()
    {
        // The delta bytes are chosen so that the RPC with delta 51 is due by delta 0.5, while the
        // RPC with 204 and the create with 255 only come out at delta 1.
        var rpcs = new SeekableNetWriter(64);
        WriteRpc(rpcs, 7, 3, 51, -2);
        WriteRpc(rpcs, 300, 4, 204, 9);
        var creates = new SeekableNetWriter(64);
        WriteCreate(creates, 12, 5, 255);
        var destroys = new SeekableNetWriter(64);
        // A destroy record has no size byte, only the entity id as a var-int and a zero delta
        // byte, so it is already handed out at delta 0.
        destroys.WriteVarInt(8);
        destroys.Write((byte)0);
        var hb = new NetHeartbeat();
        // The counts of one create, two RPCs and one destroy match the records written, and the
        // non-null state array is what HasStateData reports at the end.
        hb.Init(42, 1, creates.ToArray(), 2, rpcs.ToArray(), 1, destroys.ToArray(), new byte[] { 1 });

        var early = new List<RPCData.Handle>(hb.GetRPCsForDelta(0.5f));
        // The payload is read from the handle's reader before the handles go back to the pool
        // below.
        int earlyPayload = early[0].Data.Data.ReadVarInt();
        int earlyCreates = hb.GetEntityCreateEventsForDelta(0.5f).Count;
        int destroyed = hb.GetEntityDestroyEventsForDelta(0f)[0].Data.EntityId;
        var late = new List<RPCData.Handle>(hb.GetRPCsForDelta(1f));
        var created = hb.GetEntityCreateEventsForDelta(1f)[0].Data;
        // Both handles return to the RPCData pool once their fields have been read.
        RPCData.Free(early[0]);
        RPCData.Free(late[0]);

        Assert.Single(early);
        Assert.Equal(7, early[0].Data.RecipientId);
        Assert.Equal(3, early[0].Data.EventId);
        Assert.Equal(-2, earlyPayload);
        Assert.Single(late);
        Assert.Equal(300, late[0].Data.RecipientId);
        Assert.Equal(9, late[0].Data.Data.ReadVarInt());
        Assert.Equal(0, earlyCreates);
        Assert.Equal(12, created.EntityId);
        Assert.Equal(5, created.PrefabIndex);
        Assert.Equal(8, destroyed);
        Assert.True(hb.HasStateData());
    }

    [Fact]
    public void ParsingStopsAtARecordThatOverrunsTheData()
    {
        var rpcs = new SeekableNetWriter(64);
        // One well-formed RPC comes first, then a record whose size byte claims 50 bytes although
        // only four are left counting the size byte (size, net id 9, event 1, delta 0); the count
        // of 3 asks for a third record that is never there.
        WriteRpc(rpcs, 7, 3, 0, 1);
        rpcs.Write((byte)50);
        rpcs.WriteVarInt(9);
        rpcs.Write((byte)1);
        rpcs.Write((byte)0);
        var hb = new NetHeartbeat();

        // Only the first RPC is kept, and with null state data HasStateData is false.
        hb.Init(1, 0, null, 3, rpcs.ToArray(), 0, null, null);
        var parsed = new List<RPCData.Handle>(hb.GetRPCsForDelta(1f));
        RPCData.Free(parsed[0]);

        Assert.Single(parsed);
        Assert.False(hb.HasStateData());
    }

    [Fact]
    public void ReusingAHeartbeatReturnsItsUnplayedEventsToThePools()
    {
        var rpcs = new SeekableNetWriter(64);
        // Init parses these two delta-0 RPCs into pooled handles, and they stay queued because
        // nothing hands them out.
        WriteRpc(rpcs, 1, 1, 0, 0);
        WriteRpc(rpcs, 2, 1, 0, 0);
        var hb = new NetHeartbeat();
        hb.Init(1, 0, null, 2, rpcs.ToArray(), 0, null, null);
        int usedWhileQueued = RPCData.GetNumUsedInPool();

        // Initialising again frees the two unplayed handles, bringing the used count back to 0,
        // and leaves the heartbeat with no RPCs.
        hb.Init(2, 0, null, 0, null, 0, null, null);

        Assert.Equal(2, usedWhileQueued);
        Assert.Equal(0, RPCData.GetNumUsedInPool());
        Assert.Empty(hb.GetRPCsForDelta(1f));
    }

    [Fact]
    public void QueueReplaysHeartbeatsInNumberOrderUpToTheOneWanted()
    {
        var queue = new NetHeartbeatQueue();
        // The numbers arrive out of order, and 3 arrives twice.
        queue.AddHeartbeat(Heartbeat(5));
        queue.AddHeartbeat(Heartbeat(3));
        queue.AddHeartbeat(Heartbeat(4));
        queue.AddHeartbeat(Heartbeat(3));

        var numbers = new List<int>();
        // Asking for heartbeats up to 4 yields 3 and 4 once each, in ascending order, so the
        // duplicate 3 is not replayed; 5 stays queued at the front, and a second request for 4
        // finds nothing.
        foreach (var hb in queue.GetNextHeartbeats(4))
        {
            numbers.Add(hb.HeartbeatNumber);
        }

        Assert.Equal(new List<int> { 3, 4 }, numbers);
        Assert.Equal(5, queue.FrontHeartbeatNumber);
        Assert.Empty(queue.GetNextHeartbeats(4));
        Assert.Equal(1, queue.Count);
    }
}
