namespace RALRENOR.Achievement
{
    // Write side of a stat storage: the stat counters behind achievements.
    interface IStatStorage
    {
        void SetStat(EStatId statId, int value);

        // Adds increment to the stat.
        void IncrementCounter(EStatId statId, int increment);

        // Sets the stat to value only when that raises it.
        void SetIfIncrement(EStatId statId, int value);

        // Clears every stat and achievement; false when stats are not ready.
        bool ResetStatsAndAchievements();

        // Asks the storage to write its stats out soon (e.g. at the end of a match).
        void SuggestWriteOut();
    }
}
