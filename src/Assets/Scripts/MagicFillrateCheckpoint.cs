using System;

namespace RALRENOR.Net
{
    /// <summary>
    /// One entry of the mana fill-rate schedule (GameManager.FillrateCheckpoints): in round <see cref="Round"/>,
    /// once <see cref="ElapsedSeconds"/> of the war have passed, the gods refill mana at <see cref="FillRate"/>.
    /// The first entry of a round holds from the start of the round.
    /// </summary>
    [Serializable]
    public class MagicFillrateCheckpoint
    {
        /// <summary>The round (0-based) this entry belongs to.</summary>
        public int Round;

        /// <summary>Mana refilled per second from this point on.</summary>
        public float FillRate;

        /// <summary>Seconds of war elapsed in the round before this rate applies.</summary>
        public float ElapsedSeconds;
    }
}
