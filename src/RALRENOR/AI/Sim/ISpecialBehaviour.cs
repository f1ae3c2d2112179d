namespace RALRENOR.AI.Sim
{
	/// <summary>
	/// Extra per-entity behaviour inside the battle simulation (the Demon Lord summoning necro minions);
	/// it is copied along when the simulation is cloned.
	/// </summary>
	public interface ISpecialBehaviour
	{
		/// <summary>
		/// Advances the behaviour by dt seconds of simulated time inside sim, with tactics used for
		/// any casting it does.
		/// </summary>
		void Update(float dt, BattleSim sim, AITactics tactics);

		/// <summary>
		/// Sets <paramref name="clone"/>, a behaviour of the same kind, to this one's state for <paramref name="newEntity"/>.
		/// </summary>
		void CloneInto(TestEntity newEntity, ISpecialBehaviour clone);
	}
}
