using System;

namespace RALRENOR
{
	/// <summary>
	/// Attack-shape and keyword flags of a unit; the names match the stat sheets' keywords.
	/// </summary>
	[Flags]
	public enum AttackModifier
	{
		Invalid = 0,
		Single = 1 << 0,
		AreaOfEffect = 1 << 1,
		Melee = 1 << 2,
		Cone = 1 << 3,
		Lifesteal = 1 << 4,
		SelfTarget = 1 << 5
	}
}
