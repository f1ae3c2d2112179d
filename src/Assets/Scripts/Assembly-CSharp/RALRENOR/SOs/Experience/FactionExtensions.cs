/*
 * Maps each Faction value to its English name; any other value, such as an out-of-range cast,
 * throws ArgumentOutOfRangeException.
 */
using System;
using Object = UnityEngine.Object;

namespace RALRENOR
{
	public static class FactionExtensions
	{
		public static string GetString(this Faction faction)
		{
			switch (faction)
			{
				case Faction.Invalid:
					return "Invalid";
				case Faction.Human:
					return "Human";
				case Faction.Undead:
					return "Undead";
				case Faction.Demon:
					return "Demon";
				case Faction.Neutral:
					return "Neutral";
				case Faction.Realm:
					return "Realm";
				default:
					throw new ArgumentOutOfRangeException(nameof(faction), faction, null);
			}
		}
	}
}
