namespace RALRENOR.Achievement
{
    // An achievement the host detects and signals to the client whose player earned it (sent as 16 bits).
    public enum EClientAchievementSignal : short
    {
        DeathByAThousandCuts,
    }
}
