using System;

namespace RALRENOR
{
	/// <summary>
	/// The type of an entity. One value holds a specific entity type in its lower 12 bits (a small index, see TypeMask),
	/// keyword flags in bits 12 to 15 and category flags in the upper 16 bits. Prefabs set their category in
	/// Entity.m_entityType; entities add their specific type with _setType and their keywords with _addTypeFlag.
	/// </summary>
	[Flags]
	public enum EntityType
	{
		Invalid = 0,
		None = 0,

		// Specific types (lower 12 bits).
		Warrior = 1,
		Wizard = 2,
		WarCleric = 3,
		Giant = 4,
		HammerKnight = 5,
		Bomber = 6,
		Archer = 7,
		ArcherGuard = 8,
		KnightGuard = 9,
		HammerWarriorGuard = 10,
		Skeleton = 11,
		Necromancer = 12,
		NecroSpawn = 13,
		Lich = 14,
		Hulk = 15,
		Ghoul = 16,
		Skelemancer = 17,
		UndyingHorror = 18,
		Reaver = 19,
		Witch = 20,
		DemonLord = 21,
		DemonMage = 22,
		DemonWorm = 23,
		FleshLobber = 24,
		Behemoth = 25,
		IceGolem = 26,
		FortifyAttacker = 27,
		TowerDestroyer = 28,
		LightningCaster = 29,
		WarBot = 30,
		Preserver = 31,
		Death = 32,
		Bomb = 33,
		Womb = 34,
		Arrows = 35,
		FlagTower = 64,
		StrongholdTower = 65,
		Heart = 66,
		CannonTower = 67,
		Cannon = 68,
		CoffinCannon = 69,
		RisenCannon = 70,
		RisenCoffinCannon = 71,
		RisenCrypt = 72,
		ElectricityTower = 73,
		PestilenceLauncher = 74,
		RiftBombard = 75,
		RageTotem = 76,
		SpikesTrap = 96,
		LightningTrap = 97,
		ManaCatalystTrap = 98,

		TypeMask = 0xFFF,
		EntityTypeMask = TypeMask,
		DefineMask = TypeMask,
		AllUnits = TypeMask,

		// Keywords (bits 12 to 15).
		Menace = 1 << 12,
		Stealth = 1 << 13,

		// Categories (upper 16 bits).
		Unit = 1 << 16,
		Tower = 1 << 17,
		Trap = 1 << 18,

		Any = Unit | Tower | Trap
	}

	/// <summary>
	/// The material an entity is made of, which picks the impact effects and sounds when it is hit.
	/// </summary>
	public enum DamageableMaterial
	{
		Flesh,
		Stone
	}
}
