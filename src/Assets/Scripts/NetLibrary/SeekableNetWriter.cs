/*
 * Lets a NetWriter be rewound, truncated or emptied for reuse by moving the MemoryStream and its
 * BinaryWriter together. Seek from End counts backward, so Length 10 with offset 3 moves to 7.
 */
using System.IO;

namespace RALRENOR.OptNet
{
    public class SeekableNetWriter : NetWriter
    {
        public SeekableNetWriter(int initialSizeInBytes) : base (initialSizeInBytes)
        {
        }

        public void Reset()
        {
            Truncate(0);
        }

        /// <summary>
        /// Setting the length drops the bytes past it, so Size and ToArray shrink and later writes
        /// continue from there.
        /// </summary>
        public void Truncate(int length)
        {
            memoryStream.Position = length;
            memoryStream.SetLength(length);
            binaryWriter.Seek(length, SeekOrigin.Begin);
        }

        public void Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current) {
                offset += memoryStream.Position;
            } else if (origin == SeekOrigin.End) {
                offset = memoryStream.Length - offset;
            }
            memoryStream.Position = offset;
            binaryWriter.Seek((int)offset, SeekOrigin.Begin);
        }
    }
}
