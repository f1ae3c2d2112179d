using UnityEngine;

namespace RALRENOR.UI
{
	/// <summary>
	/// Layout and sprites of one minimap size (small or large): the map image and its scale, the map's place on
	/// screen at the top and at the bottom (and at the bottom while the prepare-for-war panel shows), the radius of
	/// the drawn map, and the marker sprites for strongholds (alive, destroyed, shielded ghost, with or without the
	/// king, the orderly-destruction numbers 1-6), towers, units and the Dark Shroud spell.
	/// </summary>
	[CreateAssetMenu(menuName = "RALRENOR/UI/MinimapData")]
	public class MinimapData : ScriptableObject
	{
		public Sprite BaseSprite;
		public Vector3 Scale = Vector3.one;

		public Vector2 PositionTop;
		public Vector2 PositionBottom;
		public Vector2 PositionBottomPFW;

		/// <summary>Radius of the drawn map, in minimap units; WorldRadius maps onto it.</summary>
		public float MapRadius;

		public Sprite StrongholdSprite;
		public Sprite StrongholdDeadSprite;
		public Sprite StrongholdGhostSprite;
		public Sprite StrongholdKingSprite;
		public Sprite StrongholdNoKingSprite;
		public Sprite Stronghold1Sprite;
		public Sprite Stronghold2Sprite;
		public Sprite Stronghold3Sprite;
		public Sprite Stronghold4Sprite;
		public Sprite Stronghold5Sprite;
		public Sprite Stronghold6Sprite;
		public Sprite TowerSprite;
		public Sprite UnitSprite;
		public Sprite DarkShroudSprite;
	}
}
