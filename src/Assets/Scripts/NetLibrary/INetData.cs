namespace RALRENOR.OptNet
{
    /// <summary>
    /// A serialized network payload (an RPC, create or state stream) that one writer can append into another.
    /// </summary>
    public interface INetData
    {
        /// <summary> Whether anything has been written. </summary>
        bool HasData();

        /// <summary> The number of bytes written. </summary>
        int Size { get; }

        /// <summary> A copy of the bytes written. </summary>
        byte[] ToArray();
    }
}
