namespace RALRENOR
{
    /// <summary>
    /// How a match ended for the local user. (RALRENOR.GameModes.Trials.MatchResult is a different thing: the
    /// stored result of one trial match.)
    /// </summary>
    public enum MatchResult
    {
        Win,
        Loss,
        Quit,
    }
}
