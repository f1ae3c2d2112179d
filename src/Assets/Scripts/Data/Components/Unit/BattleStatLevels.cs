/*
 * Asset holding an ordered list of UnitBattleStats, created from the editor's asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Units.Data
{
	[CreateAssetMenu( menuName = "RALRENOR/Units/Battle Stats List" )]
	public class BattleStatLevels : ScriptableObject
	{
		public List<UnitBattleStats> BattleStats = new List<UnitBattleStats>();
	}
}
