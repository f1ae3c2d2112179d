// The game's compact wire encodings (GameNetWriter/GameNetReader): health, yaw-only or full rotations,
// timers, table-packed positions and god ids, and the value ranges they refuse.
using System;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a reset engine.
/// </summary>
public class GameNetEncodingTests
{
    public GameNetEncodingTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void CompactValuesRoundTripWithinTheirResolution()
    {
        // The reader returns values in the order they were written, so the reads below must follow
        // the same sequence.
        var writer = new GameNetWriter();
        writer.WriteHealth(123.4f);
        writer.WriteHealth(-5f);
        writer.WriteRotation(Quaternion.Euler(0f, -90f, 0f));
        // The size after the yaw-only rotation is 5 bytes, including both health values; a full
        // rotation adds 4 more, for a total of 9.
        int afterYaw = writer.Size;
        writer.WriteRotation(Quaternion.Euler(30f, 45f, 0f));
        int afterFull = writer.Size;
        writer.WriteTimer(12.34f);
        writer.WritePackedPosition(new Vector3(3.2f, 5f, -7.5f));
        // This position lies past the table and reads back as (10, 0, -10).
        writer.WritePackedPosition(new Vector3(15f, 0f, -30f));
        writer.WriteGodId("god-42");

        var reader = new GameNetReader(writer.ToArray());
        float health = reader.ReadHealth();
        float noHealth = reader.ReadHealth();
        Quaternion yaw = reader.ReadRotation();
        Quaternion full = reader.ReadRotation();
        float timer = reader.ReadTimer();
        Vector3 onTable = reader.ReadPackedPosition();
        Vector3 offTable = reader.ReadPackedPosition();
        string godId = reader.ReadGodId();

        Assert.InRange(health, 123.39f, 123.4f);
        // The negative health written above reads back as 0.
        Assert.Equal(0f, noHealth);
        Assert.Equal(5, afterYaw);
        Assert.Equal(9, afterFull);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, -90f, 0f), yaw) < 3f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(30f, 45f, 0f), Quaternion.Normalize(full)) < 3f);
        Assert.InRange(timer, 12.29f, 12.31f);
        Assert.InRange(onTable.x, 3.199f, 3.2f);
        Assert.Equal(0f, onTable.y);
        Assert.InRange(onTable.z, -7.501f, -7.5f);
        Assert.Equal(new Vector3(10f, 0f, -10f), offTable);
        Assert.Equal("god-42", godId);
        // Every written byte has been consumed by the reads.
        Assert.Equal(0, reader.BackingReader.Remaining);
    }

    [Fact]
    public void ValuesOutsideTheWireRangesAreRefused()
    {
        var writer = new GameNetWriter();

        Assert.Throws<ArgumentOutOfRangeException>(() => writer.WriteHealth(250.5f));
        Assert.Throws<ArgumentOutOfRangeException>(() => writer.WriteTimer(-1.5f));
        Assert.Throws<ArgumentOutOfRangeException>(() => writer.WriteTimer(3000.5f));
        Assert.Throws<ArgumentOutOfRangeException>(() => writer.WriteAnimSpeed(4f));
        Assert.Throws<ArgumentException>(() => writer.WriteGuidBytes(new byte[15]));
        // None of the refused values left partial bytes in the writer.
        Assert.False(writer.HasData());
    }
}
