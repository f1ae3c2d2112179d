/*
 * Loads balance stats for units, towers, traps and spells into static lookup tables that the rest
 * of the game queries by entity name. At scene start the component asks CloudConnectorCore for
 * every Google Sheets table. ParseData receives the JSON and sorts each sheet by its name prefix,
 * and a runtime chooser row for each game type picks which sheet the lookups read. Builds can
 * instead call LoadStatsFromJson to load a zlib-compressed Base64 stats blob from PlayFab title
 * data or from a cached Stats.json, which replaces the tables with generic Units, Towers, Traps
 * and Spells keys. s_hasStats marks when lookups may proceed, and Update forces it on after a
 * timeout.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System;
using RALRENOR;
using Ionic.Zlib;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using PlayFab.ClientModels;
using PlayFab;
using RSG;

public class GoogleSheetDatabase : MonoBehaviour
{
	#region data
	
	/// <summary>
	/// Caps how many rows one entity list may hold, base row included, when _parseStatsFromGoogle
	/// groups level rows.
	/// </summary>
	private static int MAX_LEVEL = 4;
	
	/// <summary>
	/// One row of a unit, tower or trap sheet. GSFUJsonHelper.JsonArray builds arrays of it from
	/// sheet JSON, and the level lists in s_entityTables hold these rows. Many stats come in a
	/// general and a specific form, which SetOverrides merges.
	/// </summary>
	[System.Serializable]
	public struct UnitBattleStats
	{
		/// <summary>
		/// Row name. A base row's name, lowercased, becomes the lookup key, and a trailing digit on
		/// a following row marks that row as a further level of the entity.
		/// </summary>
		public string Entity;
		/// <summary>
		/// Kept as text and read through GetSpawnCost, which parses it as an integer.
		/// </summary>
		public string SpawnCost;
		public int UnlockLevel;
		public string LevelUpFunction;

		public float UnitAttackStrength;
		public float TowerAttackStrength;
		public float AttackStrength;
		
		public float DamageDealt;
		
		public float TimeBetweenAttacksMin;
		public float TimeBetweenAttacksMax;
		public float TimeBetweenShots;
		public float TimeToFirstAttackMin;
		public float TimeToFirstAttackMax;
		
		public float UnitAttackRange;
		public float UnitAttackMinRange;
		public float UnitTowerAttackRange;
		public float AttackRange;
		public float AttackMinRange;
		public float Range;
		
		public float UnitEngagementRange;
		public float UnitChargeRange;
		public float UnitChargeRangeMin;
		public float UnitChargeCooldown;
		
		public float Speed;
		public float TurnSpeed;
		public float FlightTurnSpeed;
		public float Health;
		public float StartHealth;
		public float DamageRadius;
		public float ProjectileDamageRange;
		
		public float ChargeModifier;
		
		public int PopCap;
		public float QueueTime;
		public float VisualizerRange;
		public float VisualizerMinRange;
		public float ExplosiveForce;
		public float Footprint;
		public float DeathExplosionDamage;
		public float DeathExplosionRange;

		public int MinionSpawnCap;
		public float MinionSpawnTime;
		
		public int NumUses;
		public float ResetTime;
		public bool Permanent;
		

		public float SecondaryAttackRadius;
		public float SecondaryAttackRange;
		public float SecondaryAttackTimeToFirst;
		public float SecondaryAttackStrength;
		public float SecondaryAttackTimeBetween;

		public float HealthDrainMax;
		public float HealthDrainTime;

		public float RadiusIncreaseMin;
		public float RadiusIncreaseMax;
		public float RadiusIncreaseTime;

		public float ChannelingOffset;
		public float ManaPerUnit;
		public float StatusEffectDuration;

		public float EnragePercentTaken;
		public float EnrageDamageIncrease;
		public float EnrageMovement;
		public float EnrageAttackSpeed;

		public float ExpKillModifier;
		public float ExpDamageModifier;

		public float CocoonHealth;

		public float RespawnTime;

		public int MaxTargets;
		
		public float FiringTimer;
		
		/// <summary>
		/// Returned by GetSpawnCost when SpawnCost is empty.
		/// </summary>
		private int m_defaultCost;

		/// <summary>
		/// Fills each specific stat that is still zero from its general counterpart. It updates the
		/// struct it is called on and returns a copy, which the caller must store. Order decides
		/// precedence: once a field is filled it is non-zero, so later overrides skip it. Example:
		/// UnitAttackStrength 0, AttackStrength 5 and DamageDealt 7 give UnitAttackStrength 5,
		/// because AttackStrength is applied first.
		/// </summary>
		public UnitBattleStats SetOverrides()
		{
			SetOverride(AttackStrength, ref UnitAttackStrength);
			SetOverride(AttackStrength, ref TowerAttackStrength);
			
			SetOverride(DamageDealt, ref UnitAttackStrength);
			SetOverride(DamageDealt, ref TowerAttackStrength);
			
			SetOverride(ProjectileDamageRange, ref DamageRadius);

			SetOverride(TimeBetweenShots, ref TimeToFirstAttackMax);
			SetOverride(TimeBetweenShots, ref TimeToFirstAttackMin);
			SetOverride(TimeBetweenShots, ref TimeBetweenAttacksMin);
			SetOverride(TimeBetweenShots, ref TimeBetweenAttacksMax);

			SetOverride(AttackMinRange, ref UnitAttackMinRange);
			SetOverride(AttackRange, ref UnitAttackRange);
			SetOverride(AttackMinRange, ref UnitAttackMinRange);

			SetOverride(AttackRange, ref UnitTowerAttackRange);

			// Range comes after AttackRange and AttackMinRange, so it only fills range fields that
			// both of those left at zero.
			SetOverride(Range, ref UnitAttackMinRange);
			SetOverride(Range, ref UnitAttackRange);

			// ResetTime fills attack timing only where TimeBetweenShots was also zero.
			SetOverride(ResetTime, ref TimeBetweenAttacksMin);
			SetOverride(ResetTime, ref TimeBetweenAttacksMax);

			return this;
		}

		/// <summary>
		/// Copies r1 into r2 only when r2 is exactly zero. A sheet value of zero therefore counts
		/// as unset, and a non-zero specific value is never overwritten.
		/// </summary>
		public void SetOverride(float r1, ref float r2)
		{
			if(r2 == 0)
			{
				r2 = r1;
			}
		}

		/// <summary>
		/// Parses SpawnCost as an int, so a non-numeric cell throws FormatException; an empty cell
		/// falls back to m_defaultCost.
		/// </summary>
		public int GetSpawnCost()
		{
			if(!SpawnCost.IsNullOrEmpty())
				return int.Parse(SpawnCost);

			return m_defaultCost;
		}

		public int GetPopCap()
		{
			return PopCap;
		}

		public int GetUnlockLevel()
		{
			return UnlockLevel;
		}
	}

	/// <summary>
	/// One runtimechooser sheet row. Type is the game mode key ("Game" or "UnitViewer" in the
	/// lookups), and the other fields name the sheets, without prefix, that lookups in that mode
	/// read.
	/// </summary>
	[System.Serializable]
	public struct ChooserData
	{
		public string Type;
		public string UnitSheet;
		public string TowerSheet;
		public string TrapSheet;
		public string SpellSheet;
	}

	/// <summary>
	/// One spell sheet row, keyed by lowercased Spell in s_spellTables. Unlike units, each spell
	/// has a single row and no level list.
	/// </summary>
	[System.Serializable]
	public struct SpellBattleStats
	{
		public string Spell;
		public int SpawnCost;
		public int UnlockLevel;
		public int Recharge;
		public bool StartCharged;

		public float UnitDamage;
		public float TowerDamage;
		public float Radius;

		public int Uses;
		public float Duration;
		public float Armor;
		public float Slow;
		public float DamageOverTime;
		public float Heal;

	}
	#endregion

	#region Unity Exposed Variables

	/// <summary>
	/// When UseTestData is on, lookups read the named sheet instead of the chooser's, and an empty
	/// name keeps the chooser's sheet for that category. Start copies these into statics because
	/// the lookups are static.
	/// </summary>
	public bool UseTestData = false;
	public string UnitTestData = "";
	public string TowerTestData = "";
	public string TrapTestData = "";
	public string SpellTestData = "";

	public GameplayDataManager GameplayDataManager;
	
	#endregion

	#region member variables

	/// <summary>
	/// Generic table keys used by the JSON load path, and as fallbacks when a chooser-named sheet
	/// is absent.
	/// </summary>
	public const string UNIT_STAT_NAME = "Units";
	public const string TOWER_STAT_NAME = "Towers";
	public const string TRAP_STAT_NAME = "Traps";
	public const string SPELL_STAT_NAME = "Spells";

	/// <summary>
	/// Title data keys for stats blobs. LoadStatsFromJson reads STAT_KEY_PC unless UserInfo
	/// supplies a custom key.
	/// </summary>
	public const string STAT_KEY_PC = "Stats_PC";
	public const string STAT_KEY_PS4 = "Stats_PS4";
	public const string STAT_KEY_VIVE = "Stats_VIVE";
	public const string STAT_KEY_OCULUS = "Stats_OCULUS";

	/// <summary>
	/// Turning GetDataFromGoogle off skips the fetch and marks stats ready at once. Timeout is the
	/// number of seconds Update waits for sheet data before giving up.
	/// </summary>
	public bool GetDataFromGoogle = true;
	public bool StopIfReadFails = true;
	public bool FetchingAtRuntime = true;
	public float Timeout = 10f;
	private float m_timeOutTimer = 10f;
	private GameplayDataManager m_instantiatedGameObj;

	/// <summary>
	/// Maps a game mode Type to its chooser row; rebuilt in Start and in ParseStatsFromJson.
	/// </summary>
	private static Dictionary<string, ChooserData> s_chooserData;
	/// <summary>
	/// Table name (for example unit_balance, or Units) to lowercased entity name to level rows,
	/// with index 0 as the base row.
	/// </summary>
	private static Dictionary<string, Dictionary<string, List<UnitBattleStats>>> s_entityTables;

	/// <summary>
	/// Table name to lowercased spell name to that spell's single row.
	/// </summary>
	private static Dictionary<string, Dictionary<string, SpellBattleStats>> s_spellTables;
	/// <summary>
	/// Becomes true once lookups may run: after a getAllTables reply, after the timeout, when
	/// Google fetching is off, or after a successful PlayFab load.
	/// </summary>
	private static bool s_hasStats = false;

	private static bool s_useTestData;
	private static string s_unitTestData;
	private static string s_towerTestData;
	private static string s_trapTestData;
	private static string s_spellTestData;

	/// <summary>
	/// A relative path, so it resolves against the process working directory. It holds the Base64
	/// blob cached from the last PlayFab fetch.
	/// </summary>
	private const string STAT_PATH = "Stats.json";

	/// <summary>
	/// Stats version in use; stays -1 until LoadStatsFromJson sets it from the client or from the
	/// loaded blob.
	/// </summary>
	public static int ActiveStatVersion = -1;

	#endregion

	#region event Functions

	public void Start()
	{
		// Always reset to false when a new scene has been loaded
		s_hasStats = false;
		
		// Fresh dictionaries keep tables from an earlier scene from answering lookups. They also
		// stop the duplicate-name checks in _parseStatsFromGoogle from tripping on names left from
		// a previous fetch.
		s_entityTables = new Dictionary<string, Dictionary<string, List<UnitBattleStats>>>();
		s_spellTables = new Dictionary<string, Dictionary<string, SpellBattleStats>>();
		s_chooserData = new Dictionary<string, ChooserData>();

		// Restarting the countdown gives each scene a full Timeout seconds for its own fetch.
		m_timeOutTimer = Timeout;
		s_useTestData = UseTestData;
		if (UseTestData)
		{
			s_unitTestData = UnitTestData;
			s_towerTestData = TowerTestData;
			s_trapTestData = TrapTestData;
			s_spellTestData = SpellTestData;
		}

		if (GetDataFromGoogle)
		{
			// Results arrive asynchronously through ParseData. Unity runs OnEnable before Start,
			// so the listener is in place before the request goes out.
			_getAllTables(FetchingAtRuntime);
		}
		else
		{
			s_hasStats = true;
		}
	}

	public void OnEnable()
	{
		// Removing the same handler in OnDisable stops responses from reaching this component once
		// it is disabled.
		CloudConnectorCore.processedResponseCallback.AddListener(ParseData);
	}

	public void OnDisable()
	{
		CloudConnectorCore.processedResponseCallback.RemoveListener(ParseData);
	}

	/// <summary>
	/// Counts down from Timeout. If sheet data has not arrived by zero, s_hasStats is forced true
	/// so waiting code moves on, and lookups then return null from the empty tables. The outer
	/// check ends the countdown after the first expiry, so the error logs only once.
	/// </summary>
	public void Update()
	{
		if (m_timeOutTimer > 0f)
		{
			m_timeOutTimer -= Time.deltaTime;
			if (!HasStats() && m_timeOutTimer <= 0f)
			{
				Debug.LogError("Timeout when trying to get google sheets data. Everything will revert to prefabs!");
				s_hasStats = true;
			}
		}
	}

	#endregion

	public static bool HasStats()
	{
		return s_hasStats;
	}


	private static string UnitTableName(string gameType, ChooserData chooserData)
	{
		return GetTableName("unit_", s_unitTestData, chooserData.UnitSheet);
	}

	private static string TowerTableName(string gameType, ChooserData chooserData)
	{
		return GetTableName("tower_", s_towerTestData, chooserData.TowerSheet);
	}

	private static string TrapTableName(string gameType, ChooserData chooserData)
	{
		return GetTableName("trap_", s_trapTestData, chooserData.TrapSheet);
	}

	/// <summary>
	/// Joins the prefix and a lowercased sheet name, preferring the test sheet when test mode is on
	/// and its name is non-empty. It returns null when that table was not loaded, so callers can
	/// fall back to a generic key. Example: prefix unit_ with chooser sheet Balance gives
	/// unit_balance, provided s_entityTables holds it.
	/// </summary>
	private static string GetTableName(string tablePrefix, string testData, string chooserSheet)
	{
		string sheetNameToUse =
			(s_useTestData && testData != "") ? testData.ToLower() : chooserSheet.ToLower();

		string tableName = tablePrefix + sheetNameToUse;
		if (!s_entityTables.ContainsKey(tableName))
		{
			return null;
		}

		return tableName;
	}

	/// <summary>
	/// Looks up the unit in the chooser-selected unit, tower and trap tables, in that order, and
	/// returns the first list found. It returns null if the mode has no chooser row or no table has
	/// the name. After ParseStatsFromJson the chooser names Units, so GetTableName looks for
	/// unit_units, finds nothing, and the ?? falls back to the Units table itself.
	/// </summary>
	public static List<UnitBattleStats> GetGameBattleStatsForEntity(string gameType, string unit)
	{
		if (s_chooserData == null || !s_chooserData.ContainsKey(gameType))
		{
			return null;
		}

		ChooserData chooserData = s_chooserData[gameType];
		string[] entityTypes =
		{
			UnitTableName(gameType, chooserData) ?? UNIT_STAT_NAME,
			TowerTableName(gameType, chooserData) ?? TOWER_STAT_NAME,
			TrapTableName(gameType, chooserData) ?? TRAP_STAT_NAME,
		};

		foreach (string e in entityTypes)
		{
			// Looks up by lowercased name because _parseStatsFromGoogle lowercases keys. The
			// ContainsKey check covers fallback names that were never loaded.
			if (s_entityTables.ContainsKey(e) && s_entityTables[e].ContainsKey(unit.ToLower()))
			{
				return s_entityTables[e][unit.ToLower()];
			}
		}


		return null;
	}

	public static List<UnitBattleStats> GetBattleStatsForEntity(string unit)
	{
		bool inBattleFieldVisualizer = false;
		// With the local flag fixed at false, UnitViewerState.InUnitViewer alone picks the
		// UnitViewer or the Game chooser row.
		return GetGameBattleStatsForEntity(UnitViewerState.InUnitViewer || inBattleFieldVisualizer ? "UnitViewer" : "Game", unit);
	}

	/// <summary>
	/// Cost, unlock level, pop cap, queue time and footprint all come from index 0, the base row.
	/// Null means no table holds the entity.
	/// </summary>
	public static int? GetCostForEntity(string unit)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if (stats != null && stats.Count > 0)
			return stats[0].GetSpawnCost();


		return null;
	}

	public static int? GetUnlockLevelForEntity(string unit)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if (stats != null && stats.Count > 0)
		{
			return stats[0].GetUnlockLevel();
		}

		return null;
	}

	public static int? GetPopCapForEntity(string unit)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if(stats != null && stats.Count > 0)
		{
			return stats[0].GetPopCap();
		}

		return null;
	}

	public static float? GetQueueTimeForUnit(string unit)
	{
		var stats = GetBattleStatsForEntity(unit);
		if(stats != null && stats.Count > 0)
			return stats[0].QueueTime;

		return null;
	}

	/// <summary>
	/// Resolves the Game chooser's spell sheet, or the test sheet, and falls back to the generic
	/// Spells table when spell_&lt;sheet&gt; is not loaded. It returns null if the spell is still
	/// not found. The nullable struct lets callers tell missing data apart from a row of zeros.
	/// </summary>
	public static SpellBattleStats? GetGameBattleStatsForSpell(string spell)
	{
		if (s_chooserData == null || !s_chooserData.ContainsKey("Game"))
		{
			return null;
		}
		
		string sheetNameToUse = s_useTestData && s_spellTestData != "" ? s_spellTestData.ToLower() : s_chooserData["Game"].SpellSheet.ToLower();
		string tableName = "";
		tableName = s_spellTables.ContainsKey("spell_" + sheetNameToUse) ? "spell_" + sheetNameToUse : SPELL_STAT_NAME;
		
		if (!s_spellTables.ContainsKey(tableName))
		{
			return null;
		}
		
		if (!s_spellTables[tableName].ContainsKey(spell.ToLower()))
		{
			return null;
		}
		
		return s_spellTables[tableName][spell.ToLower()];
	}

	/// <summary>
	/// Unlike the Game variant, this has no fallback to Spells. After ParseStatsFromJson, which
	/// installs only a Game chooser row, it therefore returns null.
	/// </summary>
	public static SpellBattleStats? GetUnitViewerBattleStatsForSpell(string spell)
	{
		if (!s_chooserData.ContainsKey("UnitViewer"))
		{
			return null;
		}

		var sheetNameToUse =
			s_useTestData && s_spellTestData != "" ? s_spellTestData.ToLower() : s_chooserData["UnitViewer"].SpellSheet.ToLower();

		var tableName = "spell_" + sheetNameToUse;

		if (!s_spellTables.ContainsKey(tableName))
		{
			return null;
		}

		if (!s_spellTables[tableName].ContainsKey(spell.ToLower()))
		{
			return null;
		}
		return s_spellTables[tableName][spell.ToLower()];

	}
	/// <summary>
	/// Routes on UnitViewerState.InUnitViewer. Every spell getter below reads through here and
	/// returns null when no row is found.
	/// </summary>
	public static SpellBattleStats? GetBattleStatsForSpell(string spell)
	{
		if (UnitViewerState.InUnitViewer)
		{
			return GetUnitViewerBattleStatsForSpell(spell);
		}
		
		return GetGameBattleStatsForSpell(spell);
	}

	public static int? GetCostForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.SpawnCost;
		return null;
	}

	public static int? GetUnlockLevelForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.UnlockLevel;
		return null;
	}

	public static int? GetRechargeForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.Recharge;
		
		return null;
	}

	public static bool? GetStartChargedForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.StartCharged;
		
		return null;
	}
	
	public static int? GetUsesForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.Uses;
		
		return null;
	}
	
	/// <summary>
	/// level indexes the list built in _parseStatsFromGoogle, with 0 as the base row. Count must
	/// exceed level, so level 2 needs three rows.
	/// </summary>
	public static float? GetVisualizerRangeForEntity(string unit, int level)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if (stats != null && stats.Count > level)
			return stats[level].UnitAttackRange;
		return null;
	}

	public static float? GetVisualizerMinRangeForEntity(string unit, int level)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if (stats != null && stats.Count > level)
			return stats[level].UnitAttackMinRange;
		return null;
	}

	public static float? GetFootprintRange(string unit)
	{
		List<UnitBattleStats> stats = GetBattleStatsForEntity(unit);
		if (stats != null && stats.Count > 0)
			return stats[0].Footprint;
		return null;
	}
	
	/// <summary>
	/// A spell's range is its Radius column.
	/// </summary>
	public static float? GetRangeForSpell(string spell)
	{
		SpellBattleStats? stats = GetBattleStatsForSpell(spell);
		if (stats != null)
			return stats.Value.Radius;
		return null;
	}

	/// <summary>
	/// runtime is passed through to CloudConnectorCore.GetAllTables; the reply comes back through
	/// ParseData.
	/// </summary>
	void _getAllTables(bool runtime = true)
	{
		CloudConnectorCore.GetAllTables(runtime);
	}

	/// <summary>
	/// A static event, so subscribers outlive scenes; ClearOnDataRetrieved empties it.
	/// </summary>
	public static event Action OnDataRetrieved;
	
	/// <summary>
	/// Parses first, then marks stats ready only for getAllTables replies, then notifies
	/// subscribers for any query type. If parsing throws on a duplicate name, the exception leaves
	/// before s_hasStats is set or the event fires, and readiness is left to the Update timeout.
	/// </summary>
	public static void ParseData(CloudConnectorCore.QueryType query, List<string> objTypeNames, List<string> jsonData)
	{
		_parseStatsFromGoogle(query, objTypeNames, jsonData);

		if (query == CloudConnectorCore.QueryType.getAllTables)
			s_hasStats = true;

		if(OnDataRetrieved != null)
			OnDataRetrieved();
	}

	/// <summary>
	/// objTypeNames and jsonData are parallel lists: the sheet name at an index describes the JSON
	/// at the same index. Sheets are sorted by lowercased name. runtimechooser fills s_chooserData,
	/// unit_, tower_ and trap_ sheets go to s_entityTables, spell_ sheets go to s_spellTables, and
	/// any other sheet is ignored.
	/// </summary>
	static void _parseStatsFromGoogle(CloudConnectorCore.QueryType query, List<string> objTypeNames, List<string> jsonData)
	{
		if (query == CloudConnectorCore.QueryType.getAllTables)
		{
			for (int dataIndex = 0; dataIndex < objTypeNames.Count; ++dataIndex)
			{
				string objTypeName = objTypeNames[dataIndex];
				if (objTypeName.ToLower() == "runtimechooser")
				{
					ChooserData[] myObjects = GSFUJsonHelper.JsonArray<ChooserData>(jsonData[dataIndex]);
					foreach (ChooserData d in myObjects)
					{
						// A repeated chooser Type throws and aborts the whole parse, since each
						// mode maps to one row.
						if (s_chooserData.ContainsKey(d.Type))
							throw new System.Exception("Two rows in sheet " + objTypeName + " have same choice type:" +
							                           d.Type);

						s_chooserData[d.Type] = d;
					}
				}
				else if (objTypeName.ToLower().StartsWith("unit_")
				         || objTypeName.ToLower().StartsWith("tower_")
				         || objTypeName.ToLower().StartsWith("trap_"))
				{
					if (s_entityTables.ContainsKey(objTypeName))
						throw new System.Exception("Two sheets in Google Sheet with same name: " + objTypeName);

					var entityTable = new Dictionary<string, List<UnitBattleStats>>();
					// Stored under the lowercased sheet name, which is the form GetTableName
					// builds.
					s_entityTables[objTypeName.ToLower()] = entityTable;
					UnitBattleStats lastUnitBattleStat = default(UnitBattleStats);
					UnitBattleStats[] myObjects = GSFUJsonHelper.JsonArray<UnitBattleStats>(jsonData[dataIndex]);

					for (int i = 0; i < myObjects.Length; ++i)
					{
						var o = myObjects[i];
						// A repeated entity row throws.
						if (entityTable.ContainsKey(o.Entity))
							throw new System.Exception("Two rows in sheet " + objTypeName + " have same unit type");

						var unitBattleStats = new List<UnitBattleStats>();
						entityTable[o.Entity.ToLower()] = unitBattleStats;
						unitBattleStats.Add(o);
						
						// Following rows whose Entity ends in a digit are appended as further
						// levels of this entity. Advancing i consumes them, so they get no key of
						// their own. Example: rows archer, archer2, archer3, knight give archer
						// the list [archer, archer2, archer3] and give knight its own list. Only
						// the last character is checked, not the name. levels stops growth at
						// MAX_LEVEL rows, so a fifth digit row starts a new entity.
						if(i + 1 < myObjects.Length)
						{
							var nextStat = myObjects[i + 1];
							int levels = 1;
							char level = nextStat.Entity[nextStat.Entity.Length - 1];
							while(i + 1 < myObjects.Length && levels < MAX_LEVEL && level <= '9' && level >= '0')
							{
								unitBattleStats.Add(nextStat);
								levels++;
								i++;
								// Refreshes the lookahead only when another row exists; otherwise
								// i+1 reaches Length and the while condition ends the loop.
								if (i + 1 < myObjects.Length)
								{
									nextStat = myObjects[i + 1];
									level = nextStat.Entity[nextStat.Entity.Length - 1];
								}
							}
						}
					}
				}
				else if (objTypeName.ToLower().StartsWith("spell_"))
				{
					if (s_spellTables.ContainsKey(objTypeName))
						throw new System.Exception("Two sheets in Google Sheet with same name: " + objTypeName);

					var spellTable = new Dictionary<string, SpellBattleStats>();
					// Lowercased for the same reason as the entity tables.
					s_spellTables[objTypeName.ToLower()] = spellTable;
					SpellBattleStats[] myObjects = GSFUJsonHelper.JsonArray<SpellBattleStats>(jsonData[dataIndex]);
					foreach (var o in myObjects)
					{
						// A repeated spell row throws, so each spell keeps exactly one row.
						if (spellTable.ContainsKey(o.Spell))
							throw new System.Exception("Two rows in sheet " + objTypeName + " have same spell type");

						spellTable[o.Spell.ToLower()] = o;
					}
				}
			}
		}
	}

	#region Base-64 Encoded Stats for production build distribution

	/// <summary>
	/// Writes the Game chooser's unit, tower, trap and spell tables under the generic keys Units,
	/// Towers, Traps and Spells, which is the shape ParseStatsFromJson casts back. It wraps them
	/// with the version and writes compressed and uncompressed files. A Game chooser row is
	/// required. A sheet name absent from the tables throws on indexing, and the catch logs the
	/// message without writing any file.
	/// </summary>
	public static void CreateStatsJson(string path, string statKey, int statsVersion)
	{
		try
		{
			// Wrap the data in a struct that contains data version
			var versionedStats = new VersionedStats
			{
				StatVersion = statsVersion,
			};

			bool prettyPrint = true;
			var dict = new Dictionary<string, object>();

			string unitSheet = "unit_" + s_chooserData["Game"].UnitSheet;
			unitSheet = unitSheet.ToLower();
			if (s_entityTables[unitSheet] != null)
			{
				Dictionary<string, List<UnitBattleStats>> unitStats = s_entityTables[unitSheet];
				dict.Add(UNIT_STAT_NAME, unitStats);
			}

			string towerSheet = "tower_" + s_chooserData["Game"].TowerSheet;
			towerSheet = towerSheet.ToLower();
			if (s_entityTables[towerSheet] != null)
			{
				Dictionary<string, List<UnitBattleStats>> towerStats = s_entityTables[towerSheet];
				dict.Add(TOWER_STAT_NAME, towerStats);
			}

			string trapSheet = "trap_" + s_chooserData["Game"].TrapSheet;
			trapSheet = trapSheet.ToLower();
			if (s_entityTables[trapSheet] != null)
			{
				Dictionary<string, List<UnitBattleStats>> trapStats = s_entityTables[trapSheet];
				dict.Add(TRAP_STAT_NAME, trapStats);
			}

			string spellSheet = "spell_" + s_chooserData["Game"].SpellSheet;
			spellSheet = spellSheet.ToLower();
			if (s_spellTables[spellSheet] != null)
			{
				Dictionary<string, SpellBattleStats> spellStats = s_spellTables[spellSheet];
				dict.Add(SPELL_STAT_NAME, spellStats);
			}
			
			versionedStats.StatDictionary = dict;
			// Holds the serialized JSON text, not a path; this text is what gets compressed.
			var uncompressedPath = JsonUtil.Serialize(versionedStats, prettyPrint) ;
			
			// Example: path Build/Stats with version 7 gives Build/Stats_V_7.json and
			// Build/Stats_V_7_Uncompressed.json.
			string compressedOutputPath = path + "_V_" + statsVersion + ".json";
			string uncompressedOutputPath = path + "_V_" + statsVersion + "_Uncompressed.json";
			
			CompressAndEncodeStats(uncompressedPath, statKey, compressedOutputPath, uncompressedOutputPath);
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	/// <summary>
	/// Encodes the text as ASCII, so non-ASCII characters become question marks. It then
	/// zlib-compresses the bytes at best compression, Base64-encodes them, and writes a JSON object
	/// mapping statKey to that string; DecodeStatString reverses this. The raw text is also written
	/// when uncompressedOutputPath is given. If compression throws, the error is logged and the
	/// file is still written with an empty value.
	/// </summary>
	public static void CompressAndEncodeStats(string statString, string statKey, string compressedOutputPath, string uncompressedOutputPath = "")
	{
		string statStringEncoded = "";

		MemoryStream ms = new MemoryStream(new ASCIIEncoding().GetBytes(statString));
		try
		{
			using (var outStream = new MemoryStream())
			{
				// leaveOpen true keeps outStream usable after the zlib stream is disposed.
				// Disposing flushes the final compressed block, so ToArray must come after this
				// using block.
				using (Stream csStream = new ZlibStream(outStream, CompressionMode.Compress, CompressionLevel.BestCompression, true))
				{
					// Copies in 128 KiB chunks until Read returns 0 at the end of the input.
					byte[] bytes = new byte[131072];
					int read;
					while ((read = ms.Read(bytes, 0, bytes.Length)) != 0)
					{
						csStream.Write(bytes, 0, read);
					}
				}
				statStringEncoded = Convert.ToBase64String(outStream.ToArray());
			}

		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
		using (FileStream fileStream = new FileStream(compressedOutputPath, FileMode.Create))
		using (StreamWriter writer = new StreamWriter(fileStream))
		{
			var jsonMap = new Dictionary<string, string>();
			jsonMap.Add(statKey, statStringEncoded);
			writer.Write(JsonUtil.Serialize(jsonMap,true));
		}

		if (!String.IsNullOrEmpty(uncompressedOutputPath))
		{
			using (FileStream fileStream = new FileStream(uncompressedOutputPath, FileMode.Create))
			using (StreamWriter writer = new StreamWriter(fileStream))
			{
				writer.Write(statString);

			}
		}
	}



	/// <summary>
	/// Reverses CompressAndEncodeStats: decodes the Base64 to bytes, writes them through a
	/// decompressing ZlibStream into outStream, and reads the result back as ASCII. Any failure,
	/// such as bad Base64 or corrupt data, is logged and an empty string is returned.
	/// </summary>
	public static string DecodeStatString(string statString)
	{
		string statStringDecoded = "";

		try
		{
			MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(statString));
			using (var outStream = new MemoryStream())
			{
				using (Stream csStream =
					new ZlibStream(outStream, CompressionMode.Decompress, CompressionLevel.BestCompression))
				{
					byte[] bytes = new byte[131072];
					int read;
					while ((read = ms.Read(bytes, 0, bytes.Length)) != 0)
					{
						csStream.Write(bytes, 0, read);
					}
				}

				// Read after the using block so the decompressor has flushed all of its output.
				statStringDecoded = Encoding.ASCII.GetString(outStream.ToArray());

			}
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}

		return statStringDecoded;
	}

	/// <summary>
	/// Replaces all static tables with the four generic ones from a decoded blob, and installs a
	/// single Game chooser row naming them so the normal lookups resolve through their fallbacks. A
	/// missing key throws KeyNotFoundException and a differently typed value throws
	/// InvalidCastException, both before any table is replaced. It does not set s_hasStats, and it
	/// ends by notifying GameplayDataManager.
	/// </summary>
	public static void ParseStatsFromJson(Dictionary<string, object> stats)
	{
		Dictionary<string, List<UnitBattleStats>> unitStats =
			(Dictionary<string, List<UnitBattleStats>>) stats[UNIT_STAT_NAME];
		Dictionary<string, List<UnitBattleStats>> towerStats =
			(Dictionary<string, List<UnitBattleStats>>) stats[TOWER_STAT_NAME];
		Dictionary<string, List<UnitBattleStats>> trapStats =
			(Dictionary<string, List<UnitBattleStats>>) stats[TRAP_STAT_NAME];
		Dictionary<string, SpellBattleStats> spellStats = (Dictionary<string, SpellBattleStats>) stats[SPELL_STAT_NAME];

		s_chooserData = new Dictionary<string, ChooserData>();
		s_entityTables = new Dictionary<string, Dictionary<string, List<UnitBattleStats>>>();
		s_spellTables = new Dictionary<string, Dictionary<string, SpellBattleStats>>();

		s_entityTables.Add(UNIT_STAT_NAME,unitStats);
		s_entityTables.Add(TOWER_STAT_NAME,towerStats);
		s_entityTables.Add(TRAP_STAT_NAME,trapStats);
		s_spellTables.Add(SPELL_STAT_NAME,spellStats);
		ChooserData chooserStats = new ChooserData()
		{
			UnitSheet = UNIT_STAT_NAME,
			TowerSheet = TOWER_STAT_NAME,
			TrapSheet = TRAP_STAT_NAME,
			SpellSheet = SPELL_STAT_NAME,
			Type = "Game"
		};
		
		s_chooserData.Add("Game",chooserStats);

		GameplayDataManager.Instance.OnGoogleSheetsDataRetrieved(false, false);
	}
	
	/// <summary>
	/// Returns a promise resolved with a log message, and resolves at once if stats are already
	/// present. In offline mode (IgnorePlayfab, ForceUseStatAssets or useStatsFromDisk) it chooses
	/// between built-in assets and the cached Stats.json, and the promise never rejects. Otherwise
	/// it fetches PlayFab title data and decodes the blob, rejecting with the error code or
	/// exception message on failure.
	/// </summary>
	public static IPromise<string> LoadStatsFromJson(bool useStatsFromDisk, Action<string> onUseLocalStats)
	{
		RALRENORLog.Critical("GoogleSheetDatabase.LoadStatsFromJson");
		var promise = new Promise<string>();
		
		if (s_hasStats)
		{
			var resultMessage = "#Stats# Resolved, already has stats V:" + ActiveStatVersion;
			promise.Resolve(resultMessage);
			RALRENORLog.Critical(resultMessage);
			return promise;
		}
		
		// use the old data from disk if the Playfab call failed
		if (UserInfo.Current.IgnorePlayfab || UserInfo.Current.ForceUseStatAssets || useStatsFromDisk)
		{
			// We won't know the version until we pull it from a file
			ActiveStatVersion = BootstrapMainUI.Instance.StatVersionWithClient;
			try
			{
				if (UserInfo.Current.ForceUseStatAssets)
				{
					var resultMessage = "#Stats# Using local stats as per UserInfo V:" + ActiveStatVersion;
					
					RALRENORLog.Critical(resultMessage);
					promise.Resolve(resultMessage);
				}
				else if (File.Exists(STAT_PATH))
				{
					var statString = DecodeStatString(File.ReadAllText(STAT_PATH));
					var versionedStats = new VersionedStats();
					JsonUtil.Deserialize(statString, ref versionedStats);
					var serverGeneratedVersion = versionedStats.StatVersion;
					
					// Example: client version 12 against file version 11 keeps the built-in stats.
					// A file version that is equal or newer is parsed, and its version becomes
					// active.
					if (BootstrapMainUI.Instance.StatVersionWithClient > serverGeneratedVersion)
					{
						// Local stats require re-fetching
						var resultMessage = "#Stats# Using local stats since client has latest V:" + ActiveStatVersion;
						RALRENORLog.Critical(resultMessage);
						promise.Resolve(resultMessage);
					}
					else
					{
						ParseStatsFromJson(versionedStats.StatDictionary);
						ActiveStatVersion = versionedStats.StatVersion;
						var resultMessage = "#Stats# Using last stats saved to disk V:" + ActiveStatVersion;
						RALRENORLog.Critical(resultMessage);
						promise.Resolve(resultMessage);
					}
				}
				else
				{
					var resultMessage = "#Stats# Using local stats as backup V:" + ActiveStatVersion;
					RALRENORLog.Critical(resultMessage);
					promise.Resolve(resultMessage);
				}
			}
			catch
			{
				// Any read, decode or parse failure still resolves, which leaves the client's
				// built-in stats and version in place.
				var resultMessage = "#Stats# Forced offline, and no stats on disk V:" + ActiveStatVersion;
				RALRENORLog.Critical(resultMessage);
				promise.Resolve(resultMessage);
			}
			
			// This will log an error to the screen to inform the player, but we still continue with outdated data
			if (!UserInfo.Current.ForceUseStatAssets | UserInfo.Current.SimulatePlayfabStatError && !PlayfabAuthenticator.ShowOfflineMessage)
			{
				onUseLocalStats("MNU_StatFetchError");
			}
			return promise;
		}

		// Set before the request so the ForceUseStatAssets branch in the callback can report the
		// client version.
		ActiveStatVersion = BootstrapMainUI.Instance.StatVersionWithClient;
		
		PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), result =>
		{
			try
			{
				var statKey = STAT_KEY_PC;
				if (!UserInfo.Current.CustomStatKey.IsNullOrEmpty())
				{
					statKey = UserInfo.Current.CustomStatKey;
				}

				// A title data entry missing this key throws inside the try, which rejects the
				// promise.
				var CompressedStatString = result.Data[statKey];
				var statString = DecodeStatString(CompressedStatString);
				var versionedStats = new VersionedStats();
				JsonUtil.Deserialize(statString, ref versionedStats);
				var serverGeneratedVersion = versionedStats.StatVersion;
				if (BootstrapMainUI.Instance.StatVersionWithClient > serverGeneratedVersion)
				{
					// Local stats require re-fetching
					var resultMessage = "#Stats# Using local stats since client has latest V:" + ActiveStatVersion;
					RALRENORLog.Critical(resultMessage);
					promise.Resolve(resultMessage);
				}
				else
				{
					ParseStatsFromJson(versionedStats.StatDictionary);
					var computedVersion = versionedStats.StatVersion;
					//Set to local version if we are using local stats
					if (UserInfo.Current.ForceUseStatAssets)
					{
						computedVersion = ActiveStatVersion;
					}
	
					ActiveStatVersion = computedVersion;
					var resultMessage = "#Stats# Successfully pulled stats from Playfab V:" + ActiveStatVersion;
					RALRENORLog.Critical(resultMessage);
					promise.Resolve(resultMessage);
				}
				// Both version outcomes reach this point, so stats count as present and the
				// fetched blob is cached to Stats.json even when the built-in stats were kept.
				s_hasStats = true;

				// Write the encoded data to the last file retrieved from Playfab
				System.IO.File.WriteAllText(STAT_PATH, CompressedStatString);
				
			}
			catch (Exception e)
			{
				// Decode, parse, key and file errors reject with a prefixed message.
				promise.Reject(new Exception("#Stats# Error fetching stats - " +  e.Message));
				return;
			}
			
		}, error =>
		{
			// See https://api.playfab.com/Documentation/Client/GetTitleData for error codes
			promise.Reject(new Exception(((int) error.Error).ToString()));
		});

		return promise;
	}
	
	
	/// <summary>
	/// Returns the third dot-separated part as an int: 1.4.27 gives 27 and 1.4 gives -1. A
	/// non-numeric third part throws FormatException.
	/// </summary>
	public static int GetRevisionVersionNumber(string versionString)
	{
		var versionParts = versionString.Split('.');
		if (versionParts.Length > 2)
		{
			return Convert.ToInt32(versionParts[2]);
		}

		return -1;
	}

	/// <summary>
	/// Drops every subscriber at once, since scene changes do not clear the static event.
	/// </summary>
	public static void ClearOnDataRetrieved()
	{
		OnDataRetrieved = null;

	}
	#endregion
}
