// Pooled sync values interpolated between two heartbeat snapshots (NetSyncData).
using System.Collections.Generic;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class NetSyncDataTests
{
    /// <summary>
    /// These are slot indices within each snapshot; Count is the int slot, not a number of slots.
    /// </summary>
    private const int Health = 0, Position = 1, Rotation = 2, AnimSpeed = 3, AnimFrozen = 4, Count = 5;

    public NetSyncDataTests()
    {
        Engine.Reset();
    }

    // As Unit._populateSyncData fills a snapshot from a deserialized heartbeat.
    private static NetSyncData Snapshot(NetSyncData prev, float health, Vector3 pos, Quaternion rot, float speed, bool frozen, int count)
    {
        // Alloc links the new snapshot to prev, and the interpolated getters blend from that
        // predecessor.
        NetSyncData data = NetSyncData.Alloc(prev);
        // A point value holds the predecessor's value until the blend reaches 1; the bool slot
        // takes no sample type.
        data.SetValue(Health, health, NetSyncData.SampleType.Point);
        data.SetValue(Position, pos, NetSyncData.SampleType.Interpolated);
        data.SetValue(Rotation, rot, NetSyncData.SampleType.Interpolated);
        data.SetValue(AnimSpeed, speed, NetSyncData.SampleType.Interpolated);
        data.SetValue(AnimFrozen, frozen);
        data.SetValue(Count, count, NetSyncData.SampleType.Interpolated);
        return data;
    }

    [Fact]
    public void InterpolatedValuesBlendWhilePointValuesHoldUntilTheHeartbeatEnds()
    {
        NetSyncData first = Snapshot(null, 100f, Vector3.zero, Quaternion.identity, 0f, false, 0);
        NetSyncData second = Snapshot(first, 40f, new Vector3(10f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f), 2f, true, 10);

        // Halfway from first to second, x goes from 0 to 10 giving 5, yaw goes from 0 to 90 giving
        // 45 to two decimals, and speed goes from 0 to 2 giving 1.
        Assert.Equal(new Vector3(5f, 0f, 0f), second.GetVector3Value(Position, 0.5f));
        Assert.Equal(45f, second.GetQuaternionValue(Rotation, 0.5f).eulerAngles.y, 2);
        Assert.Equal(1f, second.GetFloatValue(AnimSpeed, 0.5f));
        // The int count from 0 to 10 at 0.45 blends to 4.5 and comes out as 4.
        Assert.Equal(4, second.GetIntValue(Count, 0.45f));
        // Health is a point value, so it reads 100 until the blend is 1 and 40 from then on.
        Assert.Equal(100f, second.GetFloatValue(Health, 0.99f));
        Assert.Equal(40f, second.GetFloatValue(Health, 1f));
        Assert.True(second.GetBoolValue(AnimFrozen));
        NetSyncData.Free(second);
    }

    [Fact]
    public void BlendIsClampedAndAFirstSnapshotHoldsItsOwnValues()
    {
        // first has no predecessor, so at blend 0 it returns its own values rather than anything
        // blended.
        NetSyncData first = Snapshot(null, 100f, new Vector3(2f, 0f, 0f), Quaternion.identity, 3f, false, 6);
        NetSyncData second = Snapshot(first, 40f, new Vector3(4f, 0f, 0f), Quaternion.identity, 1f, false, 8);

        Assert.Equal(3f, first.GetFloatValue(AnimSpeed, 0f));
        Assert.Equal(6, first.GetIntValue(Count, 0f));
        Assert.Equal(new Vector3(2f, 0f, 0f), first.GetVector3Value(Position, 0f));
        Assert.Equal(100f, first.GetFloatValue(Health, 0f));
        // A blend of 1.5 is clamped to 1 and gives second's own values instead of overshooting:
        // speed 1 rather than 0, count 8 rather than 9, x 4 rather than 5.
        Assert.Equal(1f, second.GetFloatValue(AnimSpeed, 1.5f));
        Assert.Equal(8, second.GetIntValue(Count, 1.5f));
        Assert.Equal(new Vector3(4f, 0f, 0f), second.GetVector3Value(Position, 1.5f));
        NetSyncData.Free(second);
    }

    [Fact]
    public void EachNewSnapshotRecyclesTheOneBeforeItsPredecessor()
    {
        NetSyncData first = Snapshot(null, 1f, Vector3.zero, Quaternion.identity, 0f, false, 0);
        NetSyncData second = Snapshot(first, 2f, Vector3.zero, Quaternion.identity, 0f, false, 0);
        // Allocating third recycles first, the predecessor of second, so third is the same object
        // as first.
        NetSyncData third = Snapshot(second, 3f, Vector3.zero, Quaternion.identity, 4f, false, 0);

        Assert.Same(first, third);
        // second now reads its own speed 0 rather than blending toward 4, which is the speed the
        // recycled object holds as third.
        Assert.Equal(0f, second.GetFloatValue(AnimSpeed, 0.5f));
        // third blends from second, so speed from 0 to 4 at 0.5 is 2, while point health still
        // shows second's 2.
        Assert.Equal(2f, third.GetFloatValue(AnimSpeed, 0.5f));
        Assert.Equal(2f, third.GetFloatValue(Health, 0.5f));
        NetSyncData.Free(third);
    }

    [Fact]
    public void FreeingASnapshotReturnsItAndItsPredecessorToThePool()
    {
        NetSyncData first = Snapshot(null, 1f, Vector3.zero, Quaternion.identity, 0f, false, 0);
        NetSyncData second = Snapshot(first, 2f, Vector3.zero, Quaternion.identity, 0f, false, 0);
        // Freeing second also frees first, its predecessor, so the next two allocations return
        // exactly those two objects.
        NetSyncData.Free(second);

        var reused = new HashSet<NetSyncData> { NetSyncData.Alloc(null), NetSyncData.Alloc(null) };
        foreach (var d in reused)
        {
            NetSyncData.Free(d);
        }

        Assert.Contains(first, reused);
        Assert.Contains(second, reused);
    }

    [Fact]
    public void AnExhaustedPoolStillHandsOutWorkingSnapshots()
    {
        var held = new List<NetSyncData>();
        // 300 snapshots are held at once, and each is a separate object that keeps the health it
        // was given.
        for (int i = 0; i < 300; i++)
        {
            NetSyncData d = NetSyncData.Alloc(null);
            d.SetValue(Health, (float)i, NetSyncData.SampleType.Point);
            held.Add(d);
        }
        var distinct = new HashSet<NetSyncData>(held);
        // With no predecessor, blend 1 returns the snapshot's own health.
        float last = held[299].GetFloatValue(Health, 1f);
        float first = held[0].GetFloatValue(Health, 1f);
        foreach (var d in held)
        {
            NetSyncData.Free(d);
        }

        Assert.Equal(300, distinct.Count);
        Assert.Equal(299f, last);
        Assert.Equal(0f, first);
    }
}
