/// <summary>
/// A seat's colour side: Red is the opponent's side and Ally the local player's (the unit viewer spawns each side
/// with its colour).
/// </summary>
public enum TeamColor
{
	/// <summary>
	/// Serialized as numbers, so Red is 0 and Ally is 1; reordering changes saved seats.
	/// </summary>
	Red,
	Ally
}
