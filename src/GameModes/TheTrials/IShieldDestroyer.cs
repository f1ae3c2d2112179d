namespace RALRENOR.GameModes.Trials
{
    /// <summary>
    /// A game mode that decides when a tower's shield drops (Orderly Destruction: towers must fall in order).
    /// </summary>
    public interface IShieldDestroyer
    {
        bool ShouldDestroyShield(int towerId);
    }
}
