/*
 * Adds size, position and seeking to NetReader. Size and Position count from the window's start,
 * so 100 bytes of data with offset 20 give Size 80.
 */
using System.IO;

namespace RALRENOR.OptNet
{
    public class SeekableNetReader : NetReader
    {
        public SeekableNetReader(byte[] data) : base(data)
        {
        }

        public SeekableNetReader(byte[] data, int offset) : base(data, offset, data.Length - offset)
        {
        }

        public int Size
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        public void Seek(int offset, SeekOrigin origin)
        {
            BaseStream.Seek(offset, origin);
        }
    }
}
