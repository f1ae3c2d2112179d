namespace RALRENOR.GameModes
{
	/// <summary>
	/// The game mode a match is played in; the Trials pick one per trial, every other match is played as War.
	/// </summary>
	public enum GameMode
	{
		/// <summary>Destroy more strongholds than the opponent.</summary>
		War,
		/// <summary>The first to lose a stronghold loses.</summary>
		FirstToFall,
		/// <summary>The enemy strongholds must be destroyed in a given order; the others are shielded.</summary>
		OrderlyDestruction,
		/// <summary>Find and destroy the stronghold that holds the king.</summary>
		KillTheKing,
	}
}
