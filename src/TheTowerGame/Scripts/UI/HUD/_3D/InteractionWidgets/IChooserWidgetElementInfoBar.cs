using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR {
	/// A card's info bar, shared by the 3D (ChooserWidgetElementInfoBar) and 2D (ChooserWidgetElementInfoBar2D) cards:
	/// mana cost and population cap (or infinity), type icon, level stars, and the flashing of a cost or cap
	/// that stops the card from being played.
	public interface IChooserWidgetElementInfoBar {
		void SetType(EntityType type);

		void SetSpawnCost(int spawnCost);
		void SetSpawnCostTextColor(Color color);
		void ResetSpawnCostTextColor();
		void FlashSpawnCostText();
		bool IsSpawnCostFlashing();

		void SetPopCap(int popcap);
		void SetPopCapInfinite();
		void SetPopCapTextColor(Color color);
		void ResetPopCapTextColor();
		void FlashPopCapText();
		bool IsPopCapFlashing();

		void EnableStarContainer();
		void SetLevelData(int level, float progress);
		void UpdateLevelStars();
		void UpdateLevelInfo(int level, float progress);

		GameObject GetGameObject();
	}
}
