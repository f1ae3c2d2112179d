using RALRENOR.AI;

namespace RALRENOR.GameModes
{
	/// <summary>
	/// The practice AI's difficulty curve and the difficulty chosen for the match.
	/// </summary>
	public interface IDifficultyInfoProvider
	{
		DifficultyList DifficultyList { get; }

		float Difficulty { get; }
	}
}
