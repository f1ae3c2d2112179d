namespace RALRENOR.Achievement
{
    // The persisted stat counters behind achievements.
    public enum EStatId
    {
        // Matches played, per faction and per map.
        humanMatches,
        undeadMatches,
        demonMatches,
        castleGroundsMatches,
        netherrealmMatches,
        voidTempleMatches,

        // Results.
        matchesWon,
        matchesLost,
        matchesWonByForfeit,
        maskChanges,
        bestArenaScore,
        matchesSpectated,
        dominationVictories,
        marginalVictories,

        // Feats.
        bombersUsed,
        maxBehemothKills,
        lightningTrapKills,
        catalystManaAcquired,
        mostKilledBySpikeTrap,
        maxStasisKills,

        // Polled from the profile and the Trials.
        playerLevel,
        trialsWarCh1MatchesCompleted,
        trialsWarCh1StarsGained,
        trialsKillTheKingCh1MatchesCompleted,
        trialsKillTheKingCh1StarsGained,
        trialsOrderlyDestructionCh1MatchesCompleted,
        trialsOrderlyDestructionCh1StarsGained,
        trialsWarCh2MatchesCompleted,
        trialsWarCh2StarsGained,
    }
}
