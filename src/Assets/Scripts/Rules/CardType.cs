namespace RALRENOR.Rules
{
	/// <summary>
	/// A card's category: towers and traps are played while preparing for war, units and spells at war.
	/// </summary>
	public enum CardType
	{
		Unknown,
		Unit,
		Tower,
		Trap,
		MinorSpell,
		MajorSpell
	}
}
