// Opt-net serialization — zig-zag var-ints, seekable writers and readers, pooled in-place readers.
using System.Collections.Generic;
using System.IO;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class NetSerializationTests
{
    /// <summary>
    /// These are the edge values for zig-zag var-ints: -64 and 64 straddle the one-byte limit (they
    /// map to 127 and 128), ±300 take two bytes and the int extremes take five.
    /// </summary>
    private static readonly int[] s_values = { 0, -1, 1, -64, 64, 300, -300, int.MaxValue, int.MinValue };

    public NetSerializationTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void SizePrefixedMessageIsBackPatchedAndReadInPlace()
    {
        // As NetManager writes a message: a size byte, patched once the body is written, then back to the end.
        var writer = new SeekableNetWriter(64);
        // The leading 9 puts the message at offset 1, which is where the reader is told to start.
        writer.Write((byte)9);
        int header = writer.Position;
        writer.Write((byte)0);
        writer.WriteVarInt(-70);
        writer.Write("hi");
        // The size spans from the size byte itself through the var-int and the string.
        int size = writer.Position - header;
        writer.Seek(header, SeekOrigin.Begin);
        writer.Write((byte)size);
        // Returning to the end keeps the float from overwriting the body that was just patched.
        writer.Seek(0, SeekOrigin.End);
        writer.Write(2.5f);

        InPlaceBinaryReader reader = InPlaceBinaryReader.Alloc(writer.ToArray(), 1);
        int readSize = reader.ReadByte();
        int value = reader.ReadVarInt();
        string text = reader.ReadString();
        float tail = reader.ReadFloat();
        // A Remaining of 0 shows that the four reads consumed exactly the bytes after offset 1.
        int remaining = reader.Remaining;
        InPlaceBinaryReader.Free(reader);

        Assert.Equal(size, readSize);
        Assert.Equal(-70, value);
        Assert.Equal("hi", text);
        Assert.Equal(2.5f, tail);
        Assert.Equal(0, remaining);
    }

    [Fact]
    public void VarIntsRoundTripThroughEveryReaderWithSmallNegativesKeptShort()
    {
        var writer = new NetWriter();
        var sizes = new List<int>();
        foreach (int v in s_values)
        {
            // WriteVarInt returns how many bytes it wrote; the sizes pair with s_values in the
            // list asserted below.
            sizes.Add(writer.WriteVarInt(v));
        }
        byte[] data = writer.ToArray();

        // Both reader types decode the same buffer, so their var-int format has to agree with
        // NetWriter's.
        var netReader = new NetReader(data);
        var inPlace = new InPlaceBinaryReader(data);
        foreach (int v in s_values)
        {
            Assert.Equal(v, netReader.ReadVarInt());
            Assert.Equal(v, inPlace.ReadVarInt());
        }
        Assert.Equal(new List<int> { 1, 1, 1, 1, 2, 2, 2, 5, 5 }, sizes);
    }

    [Fact]
    public void TruncateDropsARejectedMessageAndReuseStartsAfresh()
    {
        var writer = new SeekableNetWriter(64);
        // Zig-zag maps 5 to 10 and -6 to 11, the two bytes kept once Truncate has cut the Int32
        // back to the position recorded before it.
        writer.WriteVarInt(5);
        int start = writer.Position;
        writer.WriteInt32(12345);
        writer.Truncate(start);
        writer.WriteVarInt(-6);

        byte[] kept = writer.ToArray();
        // Reset leaves the writer empty once its bytes have been copied out.
        writer.Reset();

        Assert.Equal(new byte[] { 10, 11 }, kept);
        Assert.False(writer.HasData());
    }

    [Fact]
    public void SeekableReaderCountsFromItsOffset()
    {
        var writer = new NetWriter();
        writer.WriteInt32(-1);
        writer.WriteInt32(7);
        writer.WriteVec3Full(new Vector3(1f, 2f, 3f));
        // The reader starts at offset 4, past the -1, and its Size of 16 is the 4 bytes of 7 plus
        // 12 of vector; Position, Seek and GetRegion all count from the offset, so seeking to 0
        // returns to the 7, which reads back as the little-endian bytes 7, 0, 0, 0.
        var reader = new SeekableNetReader(writer.ToArray(), 4);

        int first = reader.ReadInt32();
        Vector3 v = reader.ReadVec3Full();
        reader.Seek(0, SeekOrigin.Begin);

        Assert.Equal(7, first);
        Assert.Equal(new Vector3(1f, 2f, 3f), v);
        Assert.Equal(16, reader.Size);
        Assert.Equal(0, reader.Position);
        Assert.Equal(new byte[] { 7, 0, 0, 0 }, reader.GetRegion(0, 4));
        Assert.Equal(7, reader.ReadInt32());
    }

    [Fact]
    public void PooledReadersAreDistinctUntilFreedAndTheirRunningOutThrows()
    {
        var data = new byte[] { 1, 2, 3 };
        var held = new List<InPlaceBinaryReader>();
        System.Exception exhausted = null;
        try
        {
            // The loop asks for 513 readers without freeing any; the caught exception shows the
            // pool runs out first, and each reader handed out before that is a distinct object.
            for (int i = 0; i <= 512; i++)
            {
                held.Add(InPlaceBinaryReader.Alloc(data, 1));
            }
        }
        catch (System.Exception e)
        {
            exhausted = e;
        }
        var distinct = new HashSet<InPlaceBinaryReader>(held);
        InPlaceBinaryReader freed = held[3];
        // Freeing one reader and allocating again returns that same object, now reading from
        // offset 2, so its first byte is 3.
        InPlaceBinaryReader.Free(freed);
        InPlaceBinaryReader again = InPlaceBinaryReader.Alloc(data, 2);
        held[3] = again;
        byte firstOfAgain = again.ReadByte();
        // Every held reader is freed, including the reused one stored back in place of the freed
        // one.
        foreach (var r in held)
        {
            InPlaceBinaryReader.Free(r);
        }

        Assert.NotNull(exhausted);
        Assert.Equal(held.Count, distinct.Count);
        Assert.Same(freed, again);
        Assert.Equal(3, firstOfAgain);
    }
}
