namespace RALRENOR
{
    /// <summary>
    /// The kind of a finished match, for telemetry and the achievement counters: multiplayer, single-player
    /// practice, or single-player Trials in one of the four game modes. It sits in RALRENOR itself so that GameManager
    /// (RALRENOR.Net) finds it before System.IO.MatchType, which its `using System.IO` brings in.
    /// </summary>
    public enum MatchType
    {
        /// <summary>Multiplayer (versus) match.</summary>
        MP,
        /// <summary>Single-player practice against the AI.</summary>
        SPPrac,
        /// <summary>Trials, War mode.</summary>
        SPWar,
        /// <summary>Trials, First To Fall mode.</summary>
        SPFTF,
        /// <summary>Trials, Orderly Destruction mode.</summary>
        SPOD,
        /// <summary>Trials, Kill The King mode.</summary>
        SPKTK,
        /// <summary>The match type could not be determined.</summary>
        Unknown,
    }
}
