namespace RALRENOR.OptNet {

/// <summary>
/// RPC ids that any NetEntity may send about itself, whatever its class. Each class's own RPC ids count up
/// from 0 along its hierarchy (Tower 0-4, FlagTower 5-7, Unit 0-..., WarBot 15-17), so these are taken from
/// the top of the byte range, where they cannot collide with them.
/// </summary>
public enum EntityComponentRPC : byte {
    /// <summary> The entity has just been destroyed on the master client. </summary>
    EntityDestroyed = 255,
}

} // namespace RALRENOR.OptNet
