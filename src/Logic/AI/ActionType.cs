namespace RALRENOR.AI
{
	/// <summary>
	/// The kind of an AI action, so that a difficulty level (AITacticsData, DifficultyInfo) can disable it.
	/// </summary>
	public enum ActionType
	{
		None,
		FireFromSky,
		DefTowerByWizard,
		DefTowerAgainstArcherByKnight,
		DefFromWizardByArcher,
		DefFromHeroByWarrior,
		DefFromHeroByGiant
	}
}
