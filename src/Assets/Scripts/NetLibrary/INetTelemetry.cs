namespace RALRENOR.OptNet
{
    /// <summary>
    /// Counts the bytes the OptNet sends, per entity, RPC and entity lifecycle event, and reports them on Commit.
    /// </summary>
    public interface INetTelemetry
    {
        void LogEntitySerialize(int entityId, int serializeLength);

        void LogRPC(int recipientId, int eventId, int rpcDataLength);

        void LogEntityCreated(int entityId, int initDataLength);

        void LogEntityDeleted(int entityId);

        /// <summary> Reports (posts or writes) what has been logged since the last commit. </summary>
        void Commit();

        void OnMatchBegin();

        void OnMatchEnd();
    }
}
