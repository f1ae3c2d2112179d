namespace RALRENOR.GameModes
{
	/// <summary>
	/// When the match scroll (faction or arena choice) first opens for the local player: by itself as soon as
	/// a seat is assigned, or only when asked for (the Trials and the unit viewer open theirs themselves).
	/// </summary>
	public enum InitialScrollOptions
	{
		ShowOnSeatAssignment,
		ShowManually
	}
}
