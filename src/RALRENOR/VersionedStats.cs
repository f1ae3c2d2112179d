using System.Collections.Generic;

namespace RALRENOR
{
	/// <summary>
	///   The payload of the distributable balance-stats file: the version the stats were made at, and every
	///   stat table keyed by its name (unit, tower, trap and spell stats). GoogleSheetDatabase writes it with
	///   JsonUtil.Serialize and reads it back with JsonUtil.Deserialize, then compares StatVersion with the
	///   client's stat version to choose between local and server stats.
	/// </summary>
	public class VersionedStats
	{
		public int StatVersion;
		public Dictionary<string, object> StatDictionary;

		public VersionedStats()
		{
			// A fresh instance holds version -1 and an empty, never null, dictionary until it is
			// filled.
			StatVersion = -1;
			StatDictionary = new Dictionary<string, object>();
		}
	}
}
