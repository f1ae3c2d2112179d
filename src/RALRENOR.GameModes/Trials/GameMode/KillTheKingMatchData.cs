/*
 * Lists the 1-based tower ids from which the king's starting tower is drawn.
 */
namespace RALRENOR.GameModes.Trials
{
	public class KillTheKingMatchData : IMatchModeData
	{
		public int[] Towers;
	}
}
