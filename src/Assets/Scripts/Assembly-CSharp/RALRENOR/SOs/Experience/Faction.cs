namespace RALRENOR
{
	/// <summary>
	/// A deck, a god's faction, and a map or arena.
	/// </summary>
	public enum Faction
	{
		Human = 0,
		Undead = 1,
		Demon = 2,
		Neutral = 3,
		Realm = 4,
		/// <summary>
		/// default(Faction) is Human (0), not Invalid.
		/// </summary>
		Invalid = -1,
	}
}
