using RALRENOR.GameModes;

namespace RALRENOR
{
	/// <summary>
	/// Feeds the card hand (ChooserWidget.SetDataProvider): mana, card instances, unit counts for the population caps
	/// and the match's card costs. The local Player, the AI's game state and the simulation's gods provide it.
	/// </summary>
	public interface IChooserWidgetProvider
	{
		float GetAvailableMagic();

		bool WarBegun();

		/// <summary>
		/// The live God behind the hand, or null for a simulated one.
		/// </summary>
		God GetGod();

		/// <summary>
		/// How many units of this name the owner has on the field now.
		/// </summary>
		int GetUnitCount(string unitName);

		CardInstanceList GetCardInstanceList();

		bool IsAI { get; }

		ICardInfoProvider CardInfoProvider { get; }
	}
}
