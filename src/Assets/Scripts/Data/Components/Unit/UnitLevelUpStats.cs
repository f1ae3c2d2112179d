/*
 * Serializable level-up rule embedded in UnitKeywordStats: a criterion kind, a list of float
 * amounts and an EntityType, edited inline where it is used.
 */
using System.Collections.Generic;

namespace RALRENOR.Units.Data
{
	[System.Serializable]
	public class UnitLevelUpStats
	{
		public enum CriteriaType { Kill, DealDamage, Spawned, Regenerate, Lifesteal, Heal, DamageOverTime}

		public CriteriaType Criteria;
		public List<float> AmountPerLevel;
		public EntityType Type;
	}
}
