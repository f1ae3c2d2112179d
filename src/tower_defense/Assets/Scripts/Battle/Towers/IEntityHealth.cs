namespace RALRENOR
{
    /// <summary>
    /// An entity with health: the value the AI's snapshot of the battle copies into its simulation.
    /// </summary>
    public interface IEntityHealth
    {
        float AttackHealth { get; }
    }
}
