/*
 * Asset holding XP amounts for a match and computing totals from towers destroyed, tower count,
 * win and quit; tower counts other than 4, 5 or 6 log an error and use the 6-tower value.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR
{
	[CreateAssetMenu(menuName = "RALRENOR/XpRewards")]
	public class XpRewards : ScriptableObject
	{
		public int PlayedMatch = 150;

		// base towers xp = 20
		public int TowerDestroyed4 = 30;
		public int TowerDestroyed5 = 25;
		public int TowerDestroyed6 = 20;

		public int VictoryBonus = 30;

		[InfoBox(
			"this is required for maps with 5 towers, which currently are worth 25, expect the last one is worth 20 (so we round to a nice 120 for all maps)",
			InfoMessageType.Info)]
		public int TowerXpCap = 120;

		/// <summary>
		/// Quitting drops only the match XP, while tower and victory XP still count; e.g. 5 of 5
		/// towers, won, not quit: 150 + min(125, 120) + 30 = 300.
		/// </summary>
		public int GetTotalXpReward(int towersDestroyed, int towersOnMap, bool won, bool quit)
		{
			var xpPerTower = _xpPerTower(towersOnMap);
			var xp = quit ? 0 : PlayedMatch;

			var xpFromTower = Mathf.Clamp(xpPerTower*towersDestroyed, 0, TowerXpCap);

			xp += xpFromTower;

			if (won)
			{
				xp += VictoryBonus;
			}

			return xp;
		}

		public int XpForTower(int towersOnMap, int towerNumber)
		{
			var xpPerTower = _xpPerTower(towersOnMap);

			// The last tower takes what is left under the cap: with 5 towers, 120 - 25*4 = 20.
			if (towersOnMap == towerNumber)
			{
				return TowerXpCap - (xpPerTower*(towersOnMap - 1));
			}

			return xpPerTower;
		}

		public int GetTotalXpForTowersDestroyed(int towersDestroyed, int towersOnMap)
		{
			return Mathf.Clamp(_xpPerTower(towersOnMap)*towersDestroyed, 0, TowerXpCap);
		}

		private int _xpPerTower(int towersOnMap)
		{
			switch (towersOnMap)
			{
				case 4:
					return TowerDestroyed4;
				case 5:
					return TowerDestroyed5;
				case 6:
					return TowerDestroyed6;
				default:
					Debug.LogError("no xp for towersOnMap:" + towersOnMap);
					return TowerDestroyed6;
			}
		}
	}
}
