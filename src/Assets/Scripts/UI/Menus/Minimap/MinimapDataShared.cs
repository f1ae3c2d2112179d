using UnityEngine;

namespace RALRENOR.UI
{
	/// <summary>
	/// Minimap settings shared by every size: the pooled prefabs for regions, markers and spell areas, the map's
	/// alpha, how regions are tinted by their owner's team colour, the Dark Shroud status effects that hide
	/// entities and the colour of its area, the slide speeds, and the world radius that is mapped onto the map.
	/// </summary>
	[CreateAssetMenu(menuName = "RALRENOR/UI/MinimapDataShared")]
	public class MinimapDataShared : ScriptableObject
	{
		public GameObject RegionPrefab;
		public GameObject MarkerPrefab;
		public GameObject SpellPrefab;

		public float BaseAlpha = 1f;
		public Color RegionBlendColor;
		public float RegionBlendAmount;
		public Color NeutralRegionColor;

		/// <summary>The Dark Shroud effect as it lies on the local player's own units; such units are not marked.</summary>
		public StatusEffect DarkShroudEffectEnemy;
		/// <summary>The Dark Shroud effect as it lies on the other player's units; such units are not marked.</summary>
		public StatusEffect DarkShroudEffectAlly;
		public Color DarkShroudAOEColor;

		/// <summary>How fast the map slides aside for the prepare-for-war panel (fraction per second).</summary>
		public float PFWOffsetSpeed;
		/// <summary>How fast the map slides on and off screen (fraction per second).</summary>
		public float OffscreenSpeed;

		/// <summary>Radius of the playing field in world units.</summary>
		public float WorldRadius;
	}
}
