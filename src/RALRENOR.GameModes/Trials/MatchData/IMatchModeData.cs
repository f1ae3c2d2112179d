namespace RALRENOR.GameModes.Trials
{
	/// <summary>
	/// Marks the block of data that one game mode keeps per trial match (the king's towers, the destruction order).
	/// </summary>
	public interface IMatchModeData
	{
	}
}
