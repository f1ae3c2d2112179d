/*
 * Groups tower ids in a jagged array. For example, {{1,2},{3}} gives TowerCount 3.
 */
using System.Linq;

namespace RALRENOR.GameModes.Trials
{
	public class OrderedDestructionMatchData : IMatchModeData
	{
		public int[][] Towers;

		public int TowerCount => Towers.SelectMany(x => x).ToArray().Length;
	}
}
