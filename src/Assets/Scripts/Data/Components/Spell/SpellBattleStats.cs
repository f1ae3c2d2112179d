/*
 * Asset holding a spell's tuning values, created from the editor's asset menu. It has only public
 * fields and no logic, so other code decides how each value applies.
 */
using UnityEngine;

namespace RALRENOR.Units.Data
{
	[CreateAssetMenu( menuName = "RALRENOR/Spells/Battle Stats" )]
	public class SpellBattleStats : ScriptableObject
	{
		public string GoogleSheetSpellName;

		public float UnitDamage = 0.0f;
		public float TowerDamage = 0.0f;
		public float Radius;
		public float Heal = 0.0f;
		public float Duration;
		public float Armor = 0.0f;
		public float Slow;
		public float DamageOverTime;
	}
}
