using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// A base class for channel visuals
    /// </summary>
    public abstract class IChannelingVisuals
    {
        /// <param name="parentIEntity">The parent entity for this visual</param>
        /// <param name="startPos">The start positions across them</param>
        public abstract void ChannelStart(Entity parentIEntity, Vector3 startPos);

        /// <summary>
        /// Called when the channel stops. The shown implementations unfreeze their beams here.
        /// </summary>
        public abstract void ChannelEnd();

        /// <param name="deltaTime">The time since the last update</param>
        /// <param name="targets">The potential targets for the channel</param>
        /// <param name="numTargets">The number of potential targets</param>
        /// <param name="channelPos">The position the channel is currently at</param>
        public abstract void ChannelUpdate(float deltaTime, Entity[] targets, int numTargets, Vector3 channelPos);
        /// <summary>
        /// Called per channel tick, separately from the per-frame ChannelUpdate.
        /// </summary>
        public abstract void ChannelTick();

        /// <summary>
        /// The shown implementations return a new array of the entities they currently beam.
        /// </summary>
        public abstract Entity[] GetAffectedEntities();
    }
}
