namespace RALRENOR.AI
{
	/// <summary>
	/// The identity of every card and its unit, tower, trap or spell. The values index CommonData's card tables,
	/// and the names match the stat sheets' card names.
	/// </summary>
	public enum CardName
	{
		Invalid = -1,
		Warrior = 0,
		Wizard,
		WarCleric,
		Giant,
		Bomber,
		FortifyAttacker,
		TowerDestroyer,
		Skeleton,
		Necromancer,
		Necro_Spawn,
		Lich,
		Hulk,
		UndyingHorror,
		Demon_Lord,
		Demon_Mage,
		FlagTower,
		Cannon,
		CoffinCannon,
		Electricity,
		RisenCrypt,
		RageTotem,
		Spikes,
		Lightning,
		ManaCatalyst,
		FireFromSky,
		Fortify,
		DarkShroud
	}
}
