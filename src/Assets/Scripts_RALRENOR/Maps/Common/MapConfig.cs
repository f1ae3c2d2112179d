/*
 * Per-map tuning asset: unit speed and launch modifiers, radius indicator prefab and special-zone
 * status effect.
 */
using UnityEngine;

namespace RALRENOR.Maps
{
	[CreateAssetMenu(menuName = "Map/Map Config")]
	public class MapConfig : ScriptableObject
	{
		public float UnitSpeedModifier = 1.0f;
		public float UnitLaunchModifier = 14.0f;
		public GameObject RadiusIndicatorPrefab;

		// The special zone
		public StatusEffect SpecialZoneStatusEffect;
	}
}
