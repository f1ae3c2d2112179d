/*
 * Scores map positions and simulated battles for an AI that plays one of two seats. The Weight
 * methods combine spawn permission, path distance to the opponent's border points, line of sight,
 * cover and tower placement into one float per position, and a value at or below BAD_WEIGHT marks
 * a rejected spot. Callers such as GoodRangedAssassinationSpot then take the highest-scoring
 * point. Derived lists, distances and booleans are memoised in per-seat GodCacheValues and in
 * int-keyed dictionaries held by one AITacticsCache, which the On... event methods, ClearCalcs and
 * ClearAllCaches reset in part or in full as entities and towers change. WeightBattleSim and
 * WeightBattleSimNormalization clone entities into preallocated buffers, run a pooled BattleSim,
 * and turn the two teams' entity weights and magic into a ratio for the calling seat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using BattleSim = RALRENOR.AI.Sim.BattleSim;
using RALRENOR.AI.Sim;
using static RALRENOR.Util.StringExtensions;
using RALRENOR.Entities;
using RALRENOR.Util;
using static MathUtil;
using RALRENOR.Units;
using RALRENOR.Pathfinding;
using Debug = UnityEngine.Debug;
using IComparable = System.IComparable;
using Object = UnityEngine.Object;
using ILogger = RALRENOR.Util.ILogger;

namespace RALRENOR.AI
{
	/// <summary>
	/// One instance serves both seats. Most public methods take the seat's IGod and read caches
	/// indexed by its SeatNumber, so seat numbers are expected to be 0 or 1.
	/// </summary>
	public class AITactics : IGroundTester
	{
		//Hopefully `Cross' is a pretty self explanatory name, it'll iterate over each vector in such a way to draw a cross
		public static Vector2[] Cross          = {Vector2.right,  Vector2.left,  Vector2.up,  Vector2.down};
		/// <summary>
		/// Index 0 is the zero vector, so the default formation in _formationOffsets puts its first
		/// unit on the cast point and then cycles through the four directions.
		/// </summary>
		public static Vector2[] CrossWithCenter = {Vector2.zero, Vector2.right, Vector2.left, Vector2.up, Vector2.down};

		/// <summary>
		/// Seat count used by the per-seat loops; arrays such as m_weightAssassinationPosFunc are
		/// sized by it.
		/// </summary>
		public const int NUM_SEATS = 2;

		/// <summary>
		/// Number of slots in each side's preallocated working buffer. _addTestEntities writes
		/// entity i into slot i, so a side needs at least as many slots as it has entities.
		/// </summary>
		public const int MAX_ENTITY_PER_SIDE = 128;

		public const float PFW_TIME_BETWEEN_SPAWNS = .5f;


		/// <summary>
		/// Spawn time given to starting entities when they join a sim team, while units cast during
		/// the sim are added with 0.
		/// </summary>
		public const int DEFAULT_SPAWN_TIME = -10;
		/// <summary>
		/// Rejection weights. Each check returns its own value below BAD_WEIGHT, so a weight that
		/// is logged can be traced back to the test that produced it.
		/// </summary>
		public const int BAD_WEIGHT    = -100;
		private const int BAD_WEIGHT_CLEAR_SPOT  = BAD_WEIGHT - 1;
		private const int BAD_WEIGHT_SAFE_DIST   = BAD_WEIGHT - 2;
		private const int BAD_WEIGHT_BAD_DISTANCE= BAD_WEIGHT - 3;
		private const int BAD_WEIGHT_TOO_FAR     = BAD_WEIGHT - 4;
		private const int BAD_WEIGHT_TOO_FAR_TOWER = BAD_WEIGHT - 5;
		private const int BAD_WEIGHT_TOO_CLOSE    = BAD_WEIGHT - 6;
		/// <summary>
		/// Any distance or weight above this counts as unreachable. The float.MaxValue returned by
		/// the distance helpers when nothing is found always exceeds it.
		/// </summary>
		private const float BAD_DISTANCE = 1000;

		/// <summary>
		/// Largest height difference GetFlankPos accepts between a flank spot and its target.
		/// </summary>
		private const float EVEN_GROUND_DIFF   = .3f;
		/// <summary>
		/// Health below this value makes an entity count as weak in _getUnthreatenedWeakEntity.
		/// </summary>
		private const float WEAK_HP_THREASHOLD = 15;

		/// <summary>
		/// Grid coordinates -17..16 are shifted by this value into the 0..33 indices of the 34×34
		/// CanSpawnMap.
		/// </summary>
		private const int MAX_HALF_GRID = 17;
		/// <summary>
		/// Search radius used by EntityIsThreatened when it looks for the owner's unit closest to a
		/// threat.
		/// </summary>
		private const float LARGEST_RANGE = 15;

		private const float FORMATION_RADIUS = .5f;


		private const float SILLY_FORMATION_OFFSET = .25f;
		/// <summary>
		/// Radius of the circle a tower occupies when SightBlockedByTower tests a sight line
		/// against it.
		/// </summary>
		private const float TOWER_RADIUS = .35f;
		private const int RANGED_TOWER_NORMALIZATION = 5;
		private const int DEFAULT_MERGE_PATH_ITER = 10;
			
		public const int MAX_MAGIC = 12;
		/// <summary>
		/// Default XZ radius in which any of the god's own entities makes a spot not clear for
		/// spawning.
		/// </summary>
		public const float CLEAR_SPOT_RANGE = .5f;

		//________________________________
		//TryFreePointAvoid state variables
		private static readonly HashSet<TestEntity> s_EntityIsThreatened_threats = new HashSet<TestEntity>();
		private static readonly HashSet<TestEntity> s_GetThreatenedTowerWizardPos_attackers = new HashSet<TestEntity>();

		/// <summary>
		/// This pool is reset at the start of each WeightBattleSim, so entities cast during one
		/// evaluation are recycled by the next one.
		/// </summary>
		private static readonly StaticPool<TestEntity> s_spawningPool = new StaticPool<TestEntity>(() => new TestEntity("cast"), 100, "spawn");

		[NotNull]
		private readonly IGod m_anyGod;

		public SimGameInfo GameInfo;
		public IDebugInfo DebugInfo;
		[NotNull]
		private readonly AIMapData m_aiMap;
		private IEntityManager m_entityManager;

		public static RALRENOR.Util.KeyObjectStore DebugStore = new RALRENOR.Util.KeyObjectStore();

		public PathCacheUtil PathUtil;
		public AITacticsData Data;
		/// <summary>
		/// Static copy of the data set in the constructor. The static TimeBetweenAttacksAccurate
		/// and AnimTimeTillDamage read it, and the most recently constructed instance overwrites
		/// it.
		/// </summary>
		public static AITacticsData AITacticsData;
		public IAIPathFinder PathFinder;
		public IMapStatusChecker MapStatusChecker;

		private IRegionManager m_regionManager;

		/// <summary>
		/// Towers of both seats combined, for sight checks. ClearCalcs sets it to null and
		/// GetTowers() rebuilds it.
		/// </summary>
		private List<TestEntity> m_towers = new List<TestEntity>();
		private FormationCache m_formationCache;
		private PositionNotepad m_notepad;
		public static ClumpSolver ClumpSolver = new ClumpSolver();
		/// <summary>
		/// Indexed by seat number, as built by _createGodArray.
		/// </summary>
		private IGod[] m_gods;

		/// <summary>
		/// Scratch lists that are reused between calls. The lists returned from _formationOffsets
		/// and filled by GoodRangedAssassinationSpot are overwritten by the next call.
		/// </summary>
		private readonly List<Vector3> m_formationOffsets = new List<Vector3>(30);
		private readonly List<Vector3> m_assassinationPoints = new List<Vector3>(100);
		/// <summary>
		/// One prebuilt scoring delegate per seat, so each assassination search reuses the same
		/// delegate instead of creating a closure.
		/// </summary>
		private readonly Func<Vector3, float>[] m_weightAssassinationPosFunc = new Func<Vector3, float>[NUM_SEATS];

		public AITactics([NotNull] AIMapData aiMap, IGod anyGod, IEntityManager entityManager, IGroundTester groundTester,
			IRegionManager regionManager, IAIPathFinder pathFinder, IMapStatusChecker statusChecker, AITacticsData data, FormationCache formationCache)
		{
			// Throws before any field is stored, so a null map never leaves a half-built instance.
			if (aiMap == null) throw new ArgumentNullException(nameof(aiMap));
			m_entityManager = entityManager;
			// PathDistance, ToGround and path lengths all go through PathUtil and its cache, which
			// ClearAllCaches empties.
			PathUtil = new PathCacheUtil(groundTester, pathFinder);
			PathFinder = pathFinder;
			MapStatusChecker = statusChecker;
			m_regionManager = regionManager;
			// Sets the instance field and the static copy in the same step.
			AITacticsData = Data = data;
			m_anyGod = anyGod;
			m_gods = _createGodArray(m_anyGod);
			m_aiMap = aiMap;
			m_formationCache = formationCache;
			m_notepad = new PositionNotepad(m_aiMap);

			// The god array must exist before this loop runs. Each lambda captures the loop-local
			// god, so seat 0's delegate never scores positions for seat 1.
			for(int i=0;i<m_gods.Length;i++)
			{
				var god = m_gods[i];
				m_weightAssassinationPosFunc[i] = (p)=>WeightAssassinationPos(god, p);
			}
		}

		/// <summary>
		/// Replaces the whole AITacticsCache, which drops every memoised dictionary and both
		/// GodCacheValues at once. It then fills both seats' spawn maps through SetGod right away
		/// and empties the path cache. Unlike ClearCalcs, it also drops the entity lists and the
		/// GetAllFlmp cache. m_towers is left as it is.
		/// </summary>
		public void ClearAllCaches()
		{
			m_cache = new AITacticsCache();

			var ogod = m_anyGod;
			var oppGod = ogod.GetOpponent();
			_getCachedValues(ogod.SeatNumber).SetGod(ogod, this);
			_getCachedValues(oppGod.SeatNumber).SetGod(oppGod, this);

			PathUtil.ClearCache();
		}

		private GodCacheValues _getCachedValues(int godIndex)
		{
			// Indexes m_godCache directly, so a seat number outside 0..1 throws
			// IndexOutOfRangeException.
			return m_godCache[godIndex];
		}

		public void ClearEntityCache()
		{
			m_entityCache.Clear();
		}

		//called when the ai is about to start playing the game
		public void SignalGameStart()
		{
			ClearCalcs();
		}
		/// <summary>
		/// Adding any entity drops the cached entity lists. Adding a tower also resets every
		/// tower-derived and spawn-derived cache through ClearCalcs.
		/// </summary>
		public void OnAddEntity(IPositionable e)
		{
			m_entityCache.Clear();
			if(e.IsA(EntityType.Tower))
			{
				ClearCalcs();
			}
		}

		public void OnRemoveEntity()
		{
			m_entityCache.Clear();
		}

		public void OnTowerDestroyed()
		{
			ClearCalcs();
		}

		/// <summary>
		/// Drops only the caches built from tower positions or from front-line paths that end at
		/// towers. Spawn permissions, spawnable points, border points, entity lists and the
		/// per-seat Towers and FlagTowers lists stay cached.
		/// </summary>
		public void OnTowerMoved()
		{
			m_getClosestTowerByPath.Clear();
			m_weightPathWithinRangeElecCached.Clear();
			m_getAllNecroCache.Clear();
			m_sightBlockedByTowerCache.Clear();
			m_getClosestFlagTowerByPath.Clear();
			m_getInFrontTowerPosCache.Clear();
			m_coverWeights.Clear();
			foreach(var god in m_godCache)
			{
				god.FrontLineAttackPaths = null;
				god.FrontLineTerminus = null;
				god.FrontLineFlagTowers = null;
			}
		}

		/// <summary>
		/// Runs OnTowerMoved first, then clears the spawn-permission and distance caches and
		/// replaces both GodCacheValues with empty ones. A new GodCacheValues has no God and an
		/// all-false CanSpawnMap until SetGod runs for its seat, which GetOpponent does. The grid
		/// overload of CanSpawnAtPos reads that map without calling SetGod.
		/// </summary>
		public void ClearCalcs()
		{
			OnTowerMoved();
			m_towers = null;
			m_getDistToOppMeleePoint.Clear();
			m_canSpawnAtPosKeyCache.Clear();
			m_godCache = new GodCacheValues[]{new GodCacheValues(), new GodCacheValues()};
		}



		/// <summary>
		/// Checks only the god's own entities, using full 3D distance. EntitiesWithinRangeXZ below
		/// ignores height.
		/// </summary>
		public bool EntitiesWithinRange(IGod god, Vector3 pos, float range = CLEAR_SPOT_RANGE)
		{
			var entities = GetEntities(god);
			foreach (var ent in entities)
			{
				if (MathUtil.WithinDistance(ent.GetPos(), pos, range)) 
					return true;
			}
			return false;
		}

		public bool EntitiesWithinRangeXZ(IGod god, Vector3 pos, float range = CLEAR_SPOT_RANGE)
		{
			var entities = GetEntities(god);
			foreach (var ent in entities)
			{
				// Height is ignored here, so an own entity directly above or below the spot still
				// counts as inside the range.
				if (WithinDistanceXZ(ent.GetPos(), pos, range)) 
					return true;
			}
			return false;
		}



		/// <summary>
		/// Returns the list object stored in the cache, which every other caller shares until the
		/// cache is cleared, so callers must not change it. The overloads that take a result list
		/// copy into that list instead. The seat and the type are packed into one int key by
		/// _getKey.
		/// </summary>
		public List<TestEntity> GetEntities(IGod god, EntityType entityType = EntityType.Any)
		{
			List<TestEntity> cachedEntities;
			var key = _getKey(god, entityType);
			if (m_entityCache.TryGetValue(key, out cachedEntities))
			{
				return cachedEntities;
			}
			else
			{
				// Cache miss: the entity manager's list is stored as it is and returned.
				cachedEntities = m_entityManager.GetEntitiesOfGod(god, entityType);
				m_entityCache[key] = cachedEntities;
				return cachedEntities;
			}
		}

		/// <summary>
		/// Calls to this method are compiled out unless AI_DEBUG is defined. It only warms the
		/// Any-type entity cache for both seats.
		/// </summary>
		[System.Diagnostics.Conditional("AI_DEBUG")]
		public void CheckEntities()
		{
			foreach (var god in m_gods)
			{
				GetEntities(god);
			}
		}
		[System.Diagnostics.Conditional("AI_DEBUG")]
		public static void CheckEntityList(IGod god, List<TestEntity> entities, bool assertNotEmpty = true)
		{
		}



		public void GetEntities(IGod god, Func<TestEntity, bool> filter, ref List<TestEntity> result)
		{
			// result is cleared first, while AddEntities below appends, so several types can be
			// collected into one list.
			result.Clear();

			var allEntities = GetEntities(god);
			foreach (var entity in allEntities)
			{
				if (filter(entity)) result.Add(entity);
			}
		}
		public void GetEntities(IGod god, EntityType entityType, Func<TestEntity, bool> filter, ref List<TestEntity> result)
		{
			result.Clear();
			var allEntities = GetEntities(god, entityType);
			foreach (var entity in allEntities)
			{
				if (filter(entity)) result.Add(entity);
			}
		}

		public void AddEntities(IGod god, EntityType entityType, Func<TestEntity, bool> filter, ref List<TestEntity> result)
		{
			var allEntities = GetEntities(god, entityType);
			foreach (var entity in allEntities)
			{
				if (filter(entity)) result.Add(entity);
			}
		}

		public TestEntity GetEntity(IGod god, EntityType entityType, Func<TestEntity, bool> filter)
		{
			var entities = GetEntities(god, entityType);
			// Returns the first match in cached list order, or null when nothing matches.
			return entities.FirstOrDefault(filter);
		}
		public TestEntity GetEntity(IGod god, Func<TestEntity, bool> filter)
		{
			var entities = GetEntities(god);
			return entities.FirstOrDefault(filter);
		}

		public List<TestEntity> GetOtherEntities(IGod god, EntityType entityType)
		{
			// Returns the opponent's cached list, with the same rule against changing it as
			// GetEntities.
			return GetEntities(GetOpponent(god), entityType);
		}
		public int CountEntitiesWithinRange(IGod god, EntityType type, Vector3 pos, float range)
		{
			// This uses the shared scratch list; the count is read before any other call can
			// refill it.
			s_GetEntitiesWithinRange_list.Clear();
			GetEntitiesWithinRange(god, type, pos, range, s_GetEntitiesWithinRange_list);
			return s_GetEntitiesWithinRange_list.Count;
		}

		/// <summary>
		/// Instance scratch list, despite its prefix. CountEntitiesWithinRange,
		/// GetClosestEntityWithinRange and the Fortify branch of _castSpellCard each refill it, and
		/// its contents hold only until the next such call.
		/// </summary>
		private readonly List<TestEntity> s_GetEntitiesWithinRange_list = new List<TestEntity>(MAX_ENTITY_PER_SIDE);
		public void GetEntitiesWithinRange(IGod god, EntityType type, Vector3 pos, float range, List<TestEntity> withinRange)
		{
			// withinRange is cleared first, and range is tested in full 3D.
			withinRange.Clear();
			var entities = GetEntities(god, type);
			foreach (var e in entities)
			{
				if (MathUtil.WithinDistance(e.GetPos(), pos, range))
				{
					withinRange.Add(e);
				}
			}
		}

		public TestEntity GetClosestEntityWithinRange(IGod god, EntityType type, Vector3 pos, float range)
		{
			s_GetEntitiesWithinRange_list.Clear();
			GetEntitiesWithinRange(god, type, pos, range, s_GetEntitiesWithinRange_list);
			// Filters by straight-line range first, then asks AIUtil.GetClosest for the nearest of
			// the remaining entities.
			return AIUtil.GetClosest(s_GetEntitiesWithinRange_list, pos);
		}

		[Pure]
		public bool CanSpawnAtPos(IGod god, Vector3? pos)
		{
			// A missing position can never be spawned on.
			if (!pos.HasValue) return false;
			return CanSpawnAtPos(god, pos.Value);
		}

		public bool CanSpawnAtPos(IGod god, Vector3 pos)
		{
			bool result;
			// Memoised by seat and the position's x and z only, so two points that differ only in
			// height share one answer. See _getKey for the bit packing.
			var key = _getKey(god, pos);
			if (m_canSpawnAtPosKeyCache.TryGetValue(key, out result))
			{
				return result;
			}
			return m_canSpawnAtPosKeyCache[key] = _canSpawnAtPosUncached(god, pos);
		}

		public bool CanSpawnAtPos(IGod god, VectorI2 grid)
		{
			// Reads the 34×34 map precomputed by SetGod. Grid (-17,-17) maps to cell [0,0] and
			// (16,16) to [33,33]; coordinates outside that range throw IndexOutOfRangeException.
			return _getCachedValues(god.SeatNumber).CanSpawnMap[grid.X+MAX_HALF_GRID,grid.Y+MAX_HALF_GRID];
		}

		private bool _canSpawnAtPosUncached(IGod igod, Vector3 pos)
		{
			// A god that reports BetweenRounds may not spawn anywhere. Otherwise the region
			// manager decides for the god's region-owner identity. GodCacheValues fills its map
			// from this uncached form, so filling the map does not touch the keyed cache.
			if(!igod.BetweenRounds && m_regionManager.CanSpawn(igod.AsRegionOwner, pos)) return true;
			return false;
		}


		public Vector3? GetDefTowerAgainstArcherByKnightPos(IGod god)
		{
			TestEntity underAttack = null;

			// Scans the opponent's units for one that can be countered, and stops at the first
			// match in cached list order.
			foreach(var knightThreat in GetEntities(GetOpponent(god), EntityType.Unit))
			{
				// The unit must be nearly stationary (speed below 0.2), have tower attack range
				// above 2, be free of threats from god's entities, and have one of god's towers
				// within that tower attack range.
				if(knightThreat.Speed < .2f && knightThreat.AttackBattleStats.TowerAttackMaxRange > 2
					&& EntityIsThreatened(GetOpponent(god), knightThreat, false) == false
					&& GetClosestEntityWithinRange(god, EntityType.Tower, knightThreat.Position, knightThreat.AttackBattleStats.TowerAttackMaxRange) != null)
				{
					underAttack = knightThreat;
					break;
				}
			}

			if(underAttack != null)
			{
				// Returns the unit's own position if god may spawn there, otherwise the nearest
				// spawnable point by path.
				return GetClosestAttackPoint(god, underAttack.GetPos());
			}
			return null;
		}

		public Vector3? GetClosestAttackPoint(IGod god, Vector3 pos)
		{
			// The position itself wins whenever god may spawn on it.
			if(CanSpawnAtPos(god, pos))
			{
				return pos;
			}
			// GetClosestPointByPath returns null for an empty list, or when no path distance is
			// below float.MaxValue, and only then is the border list tried.
			var spawnables = GetClosestPointByPath(GetAllSpawnablePoints(god), pos);
			if (spawnables != null)
			{
				return spawnables;
			}
			Debug.LogError("I don't think this ever happens");
			var meleePoints = GetClosestPointByPath(GetAllSpawnableFlmp(god), pos);
			return meleePoints;
		}

		/// <summary>
		/// The god argument is e's owner: attackers come from GetOpponent(god) around e's position,
		/// through the shared static set. A threat that cannot target e's kind (unit or tower) is
		/// skipped. With checkTargetted set, a threat counts only when e is the closest of the
		/// owner's units within LARGEST_RANGE of that threat.
		/// </summary>
		public bool EntityIsThreatened(IGod god, TestEntity e, bool checkTargetted)
		{
			var threats = s_EntityIsThreatened_threats;
			var pos = e.GetPos();
			_getAttackersOfPoint(GetOpponent(god), pos, threats);
			var elemTypeUnit = e.IsA(EntityType.Unit);
			var elemTypeTower = e.IsA(EntityType.Tower);
			foreach (var threat in threats)
			{
				if(!threat.TargetsUnits && elemTypeUnit) continue;
				if(!threat.TargetsTowers && elemTypeTower) continue;

				if (checkTargetted == false || GetClosestEntityWithinRange(god, EntityType.Unit, threat.GetPos(), LARGEST_RANGE) == e)
				{
					return true;
				}
			}
			return false;
		}
		

		public List<TestEntity> GetMenaces(IGod god)
		{
			return GetEntities(god, EntityType.Menace);
		}

		private TestEntity _getUnthreatenedWeakMenace(IGod god)
		{
			return _getUnthreatenedWeakEntity(god, EntityType.Menace);
		}

		/// <summary>
		/// Returns the first entity in cached list order whose health is below WEAK_HP_THREASHOLD
		/// and which no attacker has as its closest target, or null if there is none.
		/// </summary>
		private TestEntity _getUnthreatenedWeakEntity(IGod god, EntityType type)
		{
			var menaces = GetEntities(god, type);
			foreach(var menace in menaces)
			{
				if(EntityIsThreatened(god, menace, true) == false && menace.Health < WEAK_HP_THREASHOLD) 
				{
					return menace;
				}
			}
			return null;
		}

		public Vector3? GetUnthreatenedMenacePosForRangedUnit(IGod god)
		{
			var opp = GetOpponent(god);
			// The menace searched for belongs to the opponent, and the spot returned is one of
			// god's spawnable points.
			var menace = _getUnthreatenedWeakMenace(opp);
			if(menace != null) 
			{
				return GoodRangedAssassinationSpot(god, menace.GetPos(), this.Data.ArcherApproxAttackRadius);
			}
			return null;
		}

		/// <summary>
		/// Returns 1 when pos can see the point in front of god's nearest flag tower within 20
		/// units, and 0 when there is no such tower, no such point or no sight line.
		/// </summary>
		public float WeightCanSeeClosestTower(IGod god, Vector3 pos)
		{
			var closestTower = GetClosestEntityWithinRange(god, EntityType.FlagTower, pos, 20f);
			if (closestTower == null) return 0;
			var getInFront = GetInFrontTowerPos(god, closestTower);
			if (getInFront != null && CanSeePosition(pos, getInFront.Value))
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Keeps god's spawnable points that are within attackRange of the target in straight-line
		/// distance and have a sight line to it, then returns the one that scores highest under
		/// WeightAssassinationPos. Returns null when no point qualifies.
		/// </summary>
		public Vector3? GoodRangedAssassinationSpot(IGod god, Vector3 target, float attackRange)
		{
			m_assassinationPoints.Clear();
			var points = GetAllSpawnablePoints(god);
			foreach (var p in points)
			{
				if (_canSee(target, attackRange, p))
				{
					m_assassinationPoints.Add(p);
				}
			}
			return AIUtil.GetMaxDefaultToNull(m_assassinationPoints, m_weightAssassinationPosFunc[god.SeatNumber]);
		}

		/// <summary>
		/// Same as GoodRangedAssassinationSpot, but a candidate also needs a detailed path to the
		/// target that _isStraightPath accepts.
		/// </summary>
		public Vector3? GoodGroundRangedAssassinationSpot(IGod god, Vector3 target, float attackRange)
		{
			m_assassinationPoints.Clear();
			var points = GetAllSpawnablePoints(god);
			foreach (var p in points)
			{
				if (_canSee(target, attackRange, p))
				{
					if (_isStraightPath(target, p))
					{
						m_assassinationPoints.Add(p);
					}
				}
			}
			return AIUtil.GetMaxDefaultToNull(m_assassinationPoints, m_weightAssassinationPosFunc[god.SeatNumber]);
		}

		[System.Diagnostics.Conditional("AI_DEBUG")]
		public void AddDebug(object o, params object[] keys)
		{
			DebugStore.Add(o, keys);
		}

		//this attempts to see if there are bottlenecks between the points
		public bool _isStraightPath(Vector3 from, Vector3 to)
		{
			// The detailed path is flattened onto y = 0 so that height changes do not make it
			// count as bent. The 0.15 tolerance is passed on to PathUtil.IsStraight.
			var path = PathToPosDetailed(from, to);
			for(var i = 0;i<path.Length;i++)
			{
				var p = path[i];
				p.y = 0f;
				path[i] = p;
			}
			return RALRENOR.Pathfinding.PathUtil.IsStraight(path, 0.15f);
		}

		/// <summary>
		/// Only opponent spawnable points within maxDist in a straight line are path-measured,
		/// which limits the number of path queries. Returns float.MaxValue when none is close
		/// enough.
		/// </summary>
		public float PathDistToOpponentSpawnPoint(IGod god, Vector3 pos, float maxDist)
		{
			var opp = GetOpponent(god);
			var minDist = float.MaxValue;
			var spawnPoints = GetAllSpawnablePoints(opp);
			for (var i=0; i<spawnPoints.Count; i++)
			{
				var p = spawnPoints[i];
				if (MathUtil.WithinDistance(p, pos, maxDist))
				{
					var pathDist = PathDistance(pos, p);
					if(pathDist < minDist) minDist = pathDist;
				}
			}
			return minDist;
		}

		public Vector3? GetAttTowerRangedPos(IGod god, EntityType towerType)
		{
			// AIUtil.GetMax picks god's spawnable point with the highest archer weight. The weight
			// is then recomputed for that point, and a value at or below zero (every rejection is
			// negative) gives null.
			var pos = AIUtil.GetMax(GetAllSpawnablePoints(god), p => WeightArcherAttackTower(god, p));

			var posWeight = WeightArcherAttackTower(god, pos);
			if(posWeight <= 0) return null;
			return pos;
		}

		public Vector3? GetAttTowerMeleePos(IGod god, EntityType towerType)
		{
			// Same selection over god's spawnable border points, using the radius-1 giant weight.
			var pos = AIUtil.GetMax(GetAllSpawnableFlmp(god), p => WeightGiantAttackTower(god, p));
			if (WeightGiantAttackTower(god, pos) <= 0) return null;
			return pos;
		}

		public bool IsFrontLineOppPathTerminus(IGod god, Vector3 pos)
		{
			// The paths used are the opponent's attack paths, so their last points lie at god's
			// towers. A point within 1 unit of any such end counts as a terminus.
			var paths = GetFrontLineAttackPaths(GetOpponent(god));
			for(var i=0; i < paths.Count; i++)
			{
				var path = paths[i];
				var dest = path[path.Length - 1];
				if(MathUtil.WithinDistance(pos, dest, 1))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Memoised by seat and the tower's x and z, so a moved tower relies on OnTowerMoved to
		/// clear this cache. A null result is cached as well and is not recomputed.
		/// </summary>
		public Vector3? GetInFrontTowerPos(IGod god, TestEntity flagTower)
		{
			var pos = flagTower.Position;
			Vector3? result;
			var key = _getKey(god, pos.x, pos.z);
			if (m_getInFrontTowerPosCache.TryGetValue(key, out result))
			{
				return result;
			}
			return m_getInFrontTowerPosCache[key] = _getInFrontTowerPosUncached(god, flagTower);
		}

		/// <summary>
		/// Finds the opponent attack path that ends within 1 unit of this flag tower and walks back
		/// from its end by GiantAttackRadius. For example, a path 8 long with a radius of 1.5 gives
		/// the point 6.5 along it. Returns null when no path ends at the tower.
		/// </summary>
		public Vector3? _getInFrontTowerPosUncached(IGod god, TestEntity flagTower)
		{
			var paths = GetFrontLineAttackPaths(GetOpponent(god));
			for(var i=0; i < paths.Count; i++)
			{
				var path = paths[i];
				var dest = path[path.Length - 1];
				if (MathUtil.WithinDistance(flagTower.GetPos(), dest, 1))
				{
					var len = PathUtil.PathLength(path);
					return PathUtil.PointAlongPath(path, len - Data.GiantAttackRadius);
				}
			}
			return null;
		}

		/// <summary>
		/// For each threatened tower of the requested type, counts the opponent attackers within
		/// WizardClumpRadius of it. The first tower with at least WizardClumpCount such attackers
		/// and a point in front of it produces the result, even if that result is null.
		/// </summary>
		public Vector3? GetThreatenedTowerWizardPos(IGod god, EntityType towerType)
		{
			var towers = _getThreatenedEntities(god, towerType);

			foreach (var entity in towers)
			{
				var attackers = s_GetThreatenedTowerWizardPos_attackers;
				_getAttackersOfPoint(GetOpponent(god), entity.GetPos(), attackers);
				var attackingEntityCountInClump = 0;
				foreach (var attacker in attackers)
				{
					// Attackers are already within their effective reach, and this keeps only
					// those bunched close to the tower itself.
					if (MathUtil.WithinDistance(attacker.GetPos(), entity.GetPos(), Data.WizardClumpRadius))
					{
						attackingEntityCountInClump++;
					}
				}
				if (attackingEntityCountInClump >= Data.WizardClumpCount)
				{
					var inFront = GetInFrontTowerPos(god, entity);
					if (inFront != null)
					{
						return GoodRangedAssassinationSpot(god, inFront.Value, Data.WizardEffectiveRadius);
					}
				}
			}
			return null;
		}

		public AIMapData GetAIMap()
		{
			return m_aiMap;
		}

		private readonly HashSet<TestEntity> m_threatenedEntities = new HashSet<TestEntity>();
		/// <summary>
		/// An entity counts as threatened when any opponent unit is within that unit's effective
		/// reach, which is its larger attack range plus twice its speed. The returned set belongs
		/// to this instance and is cleared by the next call.
		/// </summary>
		private HashSet<TestEntity> _getThreatenedEntities(IGod god, EntityType entityType)
		{
			var entities = GetEntities(god, entityType);
			m_threatenedEntities.Clear();
			for (int index = 0; index < entities.Count; index++)
			{
				var entity = entities[index];
				var attackers = GetOtherEntities(god, EntityType.Unit);
				for (int attackingIndex = 0; attackingIndex < attackers.Count; attackingIndex++)
				{
					var attacker = attackers[attackingIndex];

					var effectiveRange = _getAttackerEffectiveRange(attacker);
					if (MathUtil.WithinDistance(entity.GetPos(), attacker.GetPos(), effectiveRange))
					{
						m_threatenedEntities.Add(entity);
					}
				}
			}
			return m_threatenedEntities;
		}


		//used for rage totems
		public List<Vector3> GetAllSpawnableFlmpAndTowers(IGod god)
		{
			// Starts from god's spawnable border points and appends each opponent tower position
			// where god itself may spawn. The result is a new list, so the cached border list is
			// left as it is.
			var flmp = GetAllSpawnableFlmp(god);
			var towers = GetTowers(GetOpponent(god)).Select((t) => t.GetPos()).Where(p=>CanSpawnAtPos(god, p)).ToArray();
			var result = new List<Vector3>(flmp);
			result.AddRange(towers);
			return result;

		}

		/// <summary>
		/// Accepts only clear spots whose safe distance is above 5 and whose nearest opponent
		/// entity within archer radius is a tower. The score is then that safe distance, which lies
		/// in (5, 8]; for example, a spot 6.4 path units from the opponent scores 6.4.
		/// </summary>
		public float WeightArcherAttackTower(IGod god, Vector3 pos)
		{
			var archerApproxAttackRadius = Data.ArcherApproxAttackRadius;
			var safeWeight = WeightSafeDistance(god, pos);
			if (safeWeight > 5 && WeightAttackTower(god, pos, archerApproxAttackRadius) > 0)
			{
				return safeWeight;
			}
			return BAD_WEIGHT;
		}

		/// <summary>
		/// With radius 1, an accepted spot scores 1 - (d + 0.1) * 0.1 for tower distance d, which
		/// is between 0.99 at d = 0 and 0.89 at d = 1.
		/// </summary>
		public float WeightGiantAttackTower(IGod god, Vector3 pos)
		{
			var archerApproxAttackRadius = 1;
			var weight = WeightAttackTower(god, pos, archerApproxAttackRadius);
			return weight;
		}

		//should move this to its own filter someday
		private float WeightAttackTower(IGod god, Vector3 pos, float range)
		{
			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}

			// The nearest opponent entity of any type is used, so an opponent unit standing closer
			// than the tower makes the spot fail.
			var closestEntity = GetClosestEntityWithinRange(GetOpponent(god), EntityType.Any, pos, range);
			if (closestEntity != null && closestEntity.IsA(EntityType.Tower))
			{
				var dist = MathUtil.Distance(pos, closestEntity.GetPos());
				// Closer towers score higher, and the score stays positive while d is below 9.9.
				// For example, d = 2 gives 1 - 0.21 = 0.79.
				return 1-(dist+.1f)*.1f;
			}
			else
			{
				return BAD_WEIGHT;
			}
		}
		/// <summary>
		/// Orders grid cells mainly by X, with Y/100 as a tie-breaker whose sign follows X. For
		/// example, (3,5) gives 3.05, (-3,5) gives -3.05 and (3,-5) gives 3.05. A zero coordinate
		/// counts as non-negative.
		/// </summary>
		public float WeightGridPos(IGod god, Vector3 pos)
		{
			var grid = m_aiMap.WorldToGrid(pos);
			var y = grid.Y/100f;
			if ((grid.X >= 0) != (grid.Y >= 0))
			{
				y = -y;
			}
			return grid.X + y;
		}

		public float WeightGridPosAbs(IGod god, Vector3 pos)
		{
			var grid = m_aiMap.WorldToGrid(pos);
			var c = MAX_HALF_GRID;
			// Both coordinates are shifted to 0..33 first, so Y/100 stays below 1 and never
			// outweighs one step of X. For example, (-17, 0) gives 0 + 0.17.
			return grid.X + c + (grid.Y + c) / 100f;
		}

		/// <summary>
		/// Starts from the safe distance (0..8) plus 1 when god's own units are not already exposed
		/// there, subtracts 1 within 2.5 units of an opponent path end, and rejects spots whose
		/// total is above BAD_DISTANCE.
		/// </summary>
		public float WeightAssassinationPos(IGod god, Vector3 pos)
		{
			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}

			var safeWeight = WeightSafeDistance(god, pos);
			safeWeight += WeightSafeFromAttack(god, pos);

			//get the terminus
			var closestDest = GetClosestTerminus(god.GetOpponent(), pos);
			if (MathUtil.WithinDistance(pos, closestDest, 2.5f))
			{
				safeWeight -= 1;
			}

			//reject the spot if it's too far away
			if (safeWeight > BAD_DISTANCE)
			{
				return BAD_WEIGHT_BAD_DISTANCE;
			}

			return safeWeight;
		}

		/// <summary>
		/// Returns 0 when some opponent entity that targets units is within its unit range plus
		/// CLEAR_SPOT_RANGE of pos and god's closest unit within that range stands within 0.5 of
		/// pos in XZ. Otherwise returns 1.
		/// </summary>
		public float WeightSafeFromAttack(IGod god, Vector3 pos)
		{
			var entities = GetEntities(GetOpponent(god));
			foreach(var oppEntity in entities)
			{
				var attackRange = oppEntity.AttackBattleStats.UnitAttackMaxRange;
				if (oppEntity.TargetsUnits && MathUtil.WithinDistance(oppEntity.GetPos(), pos, attackRange+CLEAR_SPOT_RANGE))
				{
					var closestEntity = GetClosestEntityWithinRange(god, EntityType.Unit, pos, attackRange);
					if (closestEntity != null && MathUtil.WithinDistanceXZ(closestEntity.GetPos(), pos, CLEAR_SPOT_RANGE))
					{
						return 0;
					}
				}
			}
			return 1;
		}

		public List<string> GetNote(Vector3 pos)
		{
			return m_notepad.GetNote(pos);
		}

		public float WeightCannonTowerPos(IGod god, Vector3 pos)
		{
			// A cannon uses its card footprint as the clearance needed from the nav-mesh edge.
			var data = GetCard(CardName.Cannon);
			return WeightRangedTowerPos(god, pos, data.FootprintRange);
		}

		/// <summary>
		/// Requires a clear spot, a nav-mesh edge distance of at least the footprint radius, and a
		/// safe distance of at least 5. After subtracting 5, each front-line flag tower adds up to
		/// 5 points for the conditions below, and each own tower within FireFromSkyRadius subtracts
		/// 0.5. For example, a safe distance of 7 gives 2, one tower meeting all five conditions
		/// adds 5, and two nearby towers subtract 1, for a total of 6.
		/// </summary>
		public float WeightRangedTowerPos(IGod god, Vector3 pos, float footPrintRadius)
		{
			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}
			var safeDist = WeightSafeDistance(god, pos);
			if (WeightNavMeshEdgeDist(god, pos) < footPrintRadius)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}

			safeDist -= 5f;
			// A safe distance of BAD_WEIGHT also ends here, because subtracting 5 leaves it
			// negative.
			if (safeDist < 0) return BAD_WEIGHT_BAD_DISTANCE; //we're already within range

			var towers = GetFrontLineFlagTowers(god);
			for (var i=0; i<towers.Count; i++)
			{
				var flagTower = towers[i];
				var towerPos = flagTower.GetPos();

				var getInFront = GetInFrontTowerPos(god, flagTower);
				var withinRange = MathUtil.WithinDistance(towerPos, pos, Data.CannonRange);
				var closeToEndOfPath = getInFront != null && MathUtil.WithinDistance(getInFront.Value, pos, Data.CannonRange);
				var withinRangeAndLOS = closeToEndOfPath && getInFront != null && CanSeePosition(pos, getInFront.Value);
				// nearFrontLine does not depend on the current tower, so when it holds it adds a
				// point once per front-line tower.
				var nearFrontLine = false;

				var attackPaths = GetFrontLineAttackPaths(god.GetOpponent());
				foreach (var path in attackPaths)
				{
					if (MathUtil.WithinDistance(path[0], pos, Data.CannonRange))
					{
						nearFrontLine = true;
						break;
					}
				}

				//+1 for each condition we meet for this tower
				if (withinRange) safeDist+=1f;
				if (closeToEndOfPath) safeDist+=1f;
				if (withinRangeAndLOS) safeDist+= 1;
				if (nearFrontLine) safeDist+= 1;
				// The extra point requires one of the range conditions and a tower that the
				// opponent's units are not threatening.
				if ((withinRange || closeToEndOfPath || withinRangeAndLOS) && EntityIsThreatened(god.GetOpponent(), flagTower, false) == false)
				{
					safeDist += 1;
				}
			}
			var towerCount = CountEntitiesWithinRange(god, EntityType.Tower, pos, Data.FireFromSkyRadius);
			safeDist -= towerCount * 0.5f;

			//request blowout for bad distance
			if (safeDist > BAD_DISTANCE) return BAD_WEIGHT_BAD_DISTANCE;

			return safeDist;
		}

		public float WeightCover(IGod god, Vector3 pos)
		{
			// Memoised per seat and per x and z, and cleared by OnTowerMoved because towers block
			// sight lines.
			int key = _getKey(god, pos);
			float cover;
			if (m_coverWeights.TryGetValue(key, out cover))
			{
				return cover;
			}
			return m_coverWeights[key] = _weightCoverUncached(god, pos);
		}

		/// <summary>
		/// Adds the cover at pos and at its four grid neighbours, then divides the sum of those
		/// five values by Cross.Length (4). For example, cover 1 everywhere gives 1.25.
		/// </summary>
		public float WeightCover2(IGod god, Vector3 pos)
		{
			var cover = WeightCover(god, pos);
			for (var i=0; i<Cross.Length; i++)
			{
				var neighbor = pos + Cross[i].ToV3XZ() * m_aiMap.GridSize;
				cover += WeightCover(god, neighbor);
			}
			return cover/Cross.Length;
		}

		/// <summary>
		/// Starts at 1 and subtracts CoverLackPenalty for each grid point where the opponent may
		/// spawn that lies within archer radius in XZ and has a sight line to pos. The result can
		/// go below zero.
		/// </summary>
		private float _weightCoverUncached(IGod god, Vector3 pos)
		{
			float coverWeight = 1;

			//given AOE units, how much protection do we have? some number from 0 to 1
			//  (1 - if we have no protection) where to check cover, one level away from destination
			var points = GetAllWorldPoints();
			// The world and grid point lists are read by the same index i, so both must list the
			// map's points in the same order.
			var gridPoints = GetAllGridPoints();
			var oppGod = GetOpponent(god);
			for (int i = 0; i < points.Count; i++)
			{
				var p = points[i];
				// The grid-cell overload reads the precomputed spawn map, which avoids the keyed
				// cache in this loop over the whole map.
				if(CanSpawnAtPos(oppGod, gridPoints[i]) && WithinDistanceXZ(pos, p, Data.ArcherApproxAttackRadius) && CanSeePosition(pos, p))
				{
					coverWeight -= this.Data.CoverLackPenalty;
				}
			}
			return coverWeight;
		}

		/// <summary>
		/// The map's own line of sight is tested first; only when it is clear are towers tested as
		/// blockers, with results cached.
		/// </summary>
		public bool CanSeePosition(Vector3 fromPos, Vector3 destPos)
		{
			if(!MapStatusChecker.CanSee(fromPos, destPos)) return false;
			return !SightBlockedByTower(m_anyGod, fromPos, destPos);
		}

		private bool _canSee(Vector3 target, float attackRange, Vector3 p)
		{
			// The straight-line range check comes before the costlier sight test.
			if (!MathUtil.WithinDistance(target, p, attackRange)) return false;
			return CanSeePosition(p, target);
		}

		public float WeightElecBulwark1(IGod god, Vector3 pos)
		{
			//elec bulwark (secondary function is fun) - at path termini, outside of air-spike and necro range
			//the distance + weight should be better normalized to each other.  Currently a spot with a safe distance of 25
			//and 2 cover would be the same as one with 1 safe distance and 7 cover
			//good new is this will be easy to change, and is only supposed to work at path termini (where the opponent allows it)

			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}
			var safeDist = WeightSafeDistance(god, pos);
			if(safeDist < Data.ElecTowerSafeRange || safeDist > BAD_DISTANCE)
			{
				return BAD_WEIGHT_SAFE_DIST;
			}
			safeDist += WeightCover2(god, pos) * 2;

			if(safeDist < 3)
			{
				return BAD_WEIGHT_BAD_DISTANCE;
			}
			// This is the flag tower nearest pos by walking distance, which can differ from the
			// nearest one in a straight line.
			var closestTower = GetClosestFlagTowerByPath(god, pos);
			var closestPos = closestTower.GetPos();

			if(IsFrontLineOppPathTerminus(god, closestPos) == false)
			{
				return BAD_WEIGHT_TOO_FAR;
			}
			//throw an elec air spike near a tower and it can hurt you as well
			float path1 = GetDistToOppFlmp(god, closestPos);
			float path2 = GetDistToOppFlmp(god, pos);
			// If the tower is already closer to the opponent's border points than pos is, pos lies
			// behind it and is rejected.
			if(path1 < path2)
			{
				return BAD_WEIGHT_TOO_FAR_TOWER;
			}


			safeDist += GetTowers(god).Count(t => MathUtil.WithinDistance(pos, t.GetPos(), 1) == false && MathUtil.WithinDistance(pos, t.GetPos(), Data.ElecTowerRange));
			safeDist += WeightPathWithinRangeElec(god, pos) * .5f;
			return safeDist;
		}

		//assuming the opponent's front line didn't have an terminus, this'll hit one of their front line paths and place an elec tower near the end
		public float WeightElecBulwark2(IGod god, Vector3 pos)
		{
			// Requires a clear spot and requires that god's tower nearest by path to the closest
			// opponent path end is an electricity tower within ElecTowerRange of pos. It rejects
			// pos when that tower is farther from the opponent border than pos. The score is then
			// the length of opponent path within elec range.
			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}
			var fromPos = GetClosestTerminus(GetOpponent(god), pos);
			var towerToElecBorder = GetClosestTowerByPath(god, fromPos);
			if (towerToElecBorder.IsType(EntityType.ElectricityTower) == false)
			{
				return -5; //we can't elec border our own front and center towers, as slightly formational flanking would cause massive blowouts
			}
			if (MathUtil.WithinDistance(towerToElecBorder.GetPos(), pos, Data.ElecTowerRange) == false)
			{
				return BAD_WEIGHT_SAFE_DIST;
			}

			//throw an elec air spike near a tower and it can hurt you as well
			var path1 = GetDistToOppFlmp(god, towerToElecBorder.GetPos());
			var path2 = GetDistToOppFlmp(god, pos);
			if (path1 > path2)
			{
				return BAD_WEIGHT_BAD_DISTANCE;
			}

			return WeightPathWithinRangeElec(god, pos);
		}

		public float WeightElecTowerPos(IGod god, Vector3 pos)
		{
			if (ClearSpotToSpawn(god, pos) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}
			// The safe distance is capped at ElecTowerMaxSafeWeight, scaled by
			// ElecTowerSafeWeightMod, and the smoothed cover is added.
			var safeDist = WeightSafeDistance(god, pos);
			safeDist = Mathf.Min(safeDist, Data.ElecTowerMaxSafeWeight);
			safeDist *= Data.ElecTowerSafeWeightMod;
			safeDist += WeightCover2(god, pos);

			var towers = GetTowers(god);
			foreach(var tower in towers)
			{
				// A spot near an unthreatened own tower short-circuits to 1. WithinRange is given
				// a minimum of 1 and a maximum of ElecTowerRange, so a spot on top of the tower
				// does not count.
				if(WithinRange(pos, tower.GetPos(), 1, Data.ElecTowerRange) && EntityIsThreatened(GetOpponent(god), tower, false) == false)
				{
					return 1;
				}
			}

			//experiment with distance from bottom front row in the bottom left
			if (safeDist > Data.ElecTowerSafeRange)
			{
				// Only spots deeper than ElecTowerSafeRange must cover at least one unit of
				// opponent path length, and that length is added to their score.
				var withinRangeElec = WeightPathWithinRangeElec(god, pos);
				if (withinRangeElec < 1) return BAD_WEIGHT_SAFE_DIST;
				safeDist += withinRangeElec;
			}

			//request blowout for bad distance
			if (safeDist > BAD_DISTANCE) return BAD_WEIGHT_BAD_DISTANCE;

			return safeDist;
		}

		/// <summary>
		/// Built from GetFrontLineAttackPaths and cleared with them by OnTowerMoved.
		/// </summary>
		public List<Vector3> GetFrontLineTerminus(IGod god)
		{
			var cacheValues = _getCachedValues(god.SeatNumber);
			if (cacheValues.FrontLineTerminus == null)
			{
				cacheValues.FrontLineTerminus = _getFrontLineTerminus(god);
			}
			return cacheValues.FrontLineTerminus;
		}

		public List<Vector3> _getFrontLineTerminus(IGod god)
		{
			// Each path's last point, which lies at one of the opponent's towers.
			return GetFrontLineAttackPaths(god).Select(path => path[path.Length-1]).ToList();
		}

		/// <summary>
		/// Uses squared straight-line distance. With no termini it returns Vector3.zero, because
		/// the loop never runs.
		/// </summary>
		public Vector3 GetClosestTerminus(IGod god, Vector3 pos)
		{
			var min = float.MaxValue;
			var closest = Vector3.zero;
			foreach (var dest in GetFrontLineTerminus(god))
			{
				var dist = MathUtil.DistanceSq(dest, pos);
				if (dist < min)
				{
					min = dist;
					closest = dest;
				}
			}
			return closest;
		}


		public bool SightBlockedByTower(IGod god, Vector3 p1, Vector3 p2)
		{
			// The key packs both points' x and z into four 8-bit fields, so the same pair of
			// points in reverse order gets a different key.
			int key = _getKey(p1, p2);
			bool blocked;
			if (m_sightBlockedByTowerCache.TryGetValue(key, out blocked))
			{
				return blocked;
			}
			return m_sightBlockedByTowerCache[key] = _sightBlockedByTowerUncached(p1, p2);
		}

		private bool _sightBlockedByTowerUncached(Vector3 p1, Vector3 p2)
		{
			var towers = GetTowers();
			//LOOK - well, it's not a circle radius, it's not circular, but it's close enough.
			//fixing it would involve finding the furthest point on the dargo point circle from p1

			for(var i=0;i<towers.Count;i++)
			{
				var tower = towers[i];

				//skip really close towers
				if (WithinDistanceXZ(p1, tower.Position, 0.1f)) continue;
				if (WithinDistanceXZ(p2, tower.Position, 0.1f)) continue;

				if (MathUtil.LineSegmentCircleIntersects(p1, p2, tower.Position, TOWER_RADIUS))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Smallest distance from p to any segment of the corner list. With fewer than two corners
		/// there is no segment and it returns float.MaxValue.
		/// </summary>
		private float DistToPath(Vector3[] corners, Vector3 p)
		{
			var min = float.MaxValue;
			for (var i = 0; i < corners.Length - 1; i++)
			{
				var p1 = corners[i];
				var p2 = corners[i + 1];
				var d = LineSegmentPointDistance(p1, p2, p);
				if(d < min) min = d;
			}
			return min;
		}

		public float WeightRegion(IGod god, Vector3 pos)
		{
			// The region id itself is returned as the weight.
			var hasRegion = m_regionManager.GetRegionId(pos);
			return hasRegion;
		}

		public float WeightCanSpawn(IGod god, Vector3 pos)
		{
			return CanSpawnAtPos(god, pos) ? 1 : 0;
		}

		public float WeightSlow(IGod god, Vector3 pos)
		{
			var hasEffect = MapStatusChecker.IsStatusEffect(pos);
			return hasEffect ? 1 : 0;
		}

		public float WeightSlowCheck(IGod god, Vector3 pos)
		{
			// The path finder is cast to StaticPathFinder, so any other IAIPathFinder throws
			// InvalidCastException here and in WeightNavMeshEdgeDist.
			var hasEffect = ((StaticPathFinder)PathFinder).MapEffectAreaCheck(pos);
			return hasEffect ? 1 : 0;
		}

		public float WeightNavMeshEdgeDist(IGod god, Vector3 pos)
		{
			var dist = ((StaticPathFinder)PathFinder).NavMeshEdgeDist(pos);
			return dist;
		}

		public float WeightPathWithinRangeElec(IGod god, Vector3 pos)
		{
			// Memoised per seat and per x and z, and cleared by OnTowerMoved because the paths end
			// at towers.
			int key = _getKey(god, pos);
			float weight;
			if (m_weightPathWithinRangeElecCached.TryGetValue(key, out weight))
			{
				return weight;
			}
			return m_weightPathWithinRangeElecCached[key] = _weightPathWithinRangeElecUncached(god, pos);
		}

		public float _weightPathWithinRangeElecUncached(IGod god, Vector3 pos)
		{
			var opp = GetOpponent(god);
			// Picks the opponent attack path with the most length inside elec range of pos, then
			// recomputes that length for it. BAD_WEIGHT is returned only when GetMax yields no
			// path.
			var pathWithinRange = AIUtil.GetMax(GetFrontLineAttackPaths(opp),
				corners => _withinRangeAmountToPath(corners, pos, Data.ElecTowerRange));
			if(pathWithinRange != null)
			{
				return _withinRangeAmountToPath(pathWithinRange, pos, Data.ElecTowerRange);
			}
			else
			{
				return BAD_WEIGHT;
			}
		}

		/// <summary>
		/// Samples the path every 0.2 units and adds 0.2 for each sample within range, which
		/// approximates the length of path inside the circle. For example, 2 units inside gives
		/// about 10 samples, or 2.0.
		/// </summary>
		private float _withinRangeAmountToPath(Vector3[] corners, Vector3 pos, float range)
		{
			float result = 0;
			// Sampling is skipped when PathUtil.WithinBoxRange rejects the path.
			if(PathUtil.WithinBoxRange(corners, pos, range))
			{
				var len = PathUtil.PathLength(corners);
				const float sample = 0.2f;
				for(float t=0;t<len;t+=sample)
				{
					var p = PathUtil.PointAlongPath(corners, t);
					if (MathUtil.WithinDistance(pos, p, range)) result += sample;
				}
			}
			return result;
		}

		/// <summary>
		/// Maps the grounded height y to (y + 3) / 3, so y = -3 scores 0, y = 0 scores 1 and y = 3
		/// scores 2. A point with no ground below scores 0.
		/// </summary>
		public float WeightGroundPos(IGod god, Vector3 pos)
		{
			var dist = ToGround(pos);
			if (dist != null)
			{
				var p = dist.Value;
				return (p.y + 3) / 3;
			}
			return 0;
		}

		public float GetDistToOppFlmp(IGod god, Vector3 pos)
		{
			// Memoised per seat and per x and z. ClearCalcs clears it, and OnTowerMoved does not.
			int key = _getKey(god, pos);
			float dist;
			if (m_getDistToOppMeleePoint.TryGetValue(key, out dist))
			{
				return dist;
			}
			return m_getDistToOppMeleePoint[key] = _getDistToOppFlmpUncached(god, pos);
		}

		private float _getDistToOppFlmpUncached(IGod god, Vector3 pos)
		{
			// Finds the opponent's spawnable border point nearest by path, then measures the path
			// from that point back to pos. Returns float.MaxValue when the opponent has no such
			// point.
			var dist = AIUtil.GetMinValue(GetAllSpawnableFlmp(GetOpponent(god)), p=>PathUtil.PathLength(pos, p));
			if (dist != null)
			{
				return PathUtil.PathLength(dist.Value, pos);
			}
			return float.MaxValue;
		}

		public CardName GetEquivalentCard(IGod god, CardName cardName)
		{
			// Returns the first equivalent, across FactionInfos in order, that god holds in hand.
			foreach(var faction in Data.FactionInfos)
			{
				CardName equivalentCard;
				if(faction.EquivalentCards != null && faction.EquivalentCards.TryGetValue(cardName, out equivalentCard)
					&& AIUtil.HasCardInHand(god, equivalentCard))
				{
					return equivalentCard;
				}
			}

			//LOOK - this returns the same if it doesn't have the cards we need, which means it's not checking whether you have the cards in hand
			//it just assumes we do.
			return cardName;
		}

		public float WeightSafeDistance(IGod god, Vector3 pos)
		{
			// A spot where the opponent may spawn gets 0 here.
			if (CanSpawnAtPos(GetOpponent(god), pos))
			{
				return 0; //we'll block them using ground not towers
			}

			//how far away are we from a ground unit?
			float safeDist = GetDistToOppFlmp(god, pos);
			//if I can't reach this spot, it's not safe distance
			if(safeDist > BAD_DISTANCE)
			{
				return BAD_WEIGHT;
			}


			// Capped so that far-away spots stop gaining score. For example, 12.3 becomes 8 and
			// 4.5 stays 4.5; an unreachable spot returns BAD_WEIGHT (-100).
			safeDist = Mathf.Min(safeDist, 8);
			return safeDist;
		}

		public float WeightTowerDestroyerPos(IGod god, Vector3 pos)
		{
			//basically - find a spot where it can reach the nexus without getting ripped apart by minions to easily
			if (ClearSpotToSpawn(god, pos, Data.DestroyerClearSpotRadius) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}


			var cardName = GetEquivalentCard(god, CardName.TowerDestroyer);
			var data = Data.CommonData.GetBattleStats(cardName);

			// The 0.2 margin keeps the tower slightly inside the card's tower attack range, using
			// the equivalent card god actually holds.
			if(_flagTowerWithinRange(god, pos, data.TowerAttackMaxRange - .2f) == false)
			{
				return BAD_WEIGHT_SAFE_DIST;
			}

			var safeDist = WeightSafeDistance(god, pos);

			//if it's not safe, don't do it.
			if(safeDist < 2) return BAD_WEIGHT_BAD_DISTANCE;

			if (safeDist > BAD_DISTANCE)
			{
				return BAD_WEIGHT_TOO_FAR;
			}

			return safeDist;
		}

		public float WeightRisenCryptPos(IGod god, Vector3 pos)
		{
			//basically - find a spot where it can reach the nexus without getting ripped apart by minions to easily
			if (ClearSpotToSpawn(god, pos, Data.DestroyerClearSpotRadius) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}

			var safeDist = WeightSafeDistance(god, pos);

			//if it's not safe, don't do it.
			if(safeDist < 2) return BAD_WEIGHT_SAFE_DIST;

			if (safeDist > BAD_DISTANCE)
			{
				return BAD_WEIGHT_TOO_FAR;
			}

			return safeDist;
		}

		public float WeightRageTotemPos(IGod god, Vector3 pos)
		{
			if (ClearSpotToSpawn(god, pos, Data.DestroyerClearSpotRadius) == false)
			{
				return BAD_WEIGHT_CLEAR_SPOT;
			}

			// Rejects spots within RageTotemMinDistToOther of another of god's own totems.
			if (GetClosestEntityWithinRange(god, EntityType.RageTotem, pos, Data.RageTotemMinDistToOther) != null)
			{
				return BAD_WEIGHT_TOO_CLOSE;
			}

			var safeDist = WeightSafeDistance(god, pos);

			//if it's not safe, don't do it.
			if(safeDist < 2) return BAD_WEIGHT_SAFE_DIST;

			var closestDest = GetClosestTerminus(god.GetOpponent(), pos);
			// Walking distance to the nearest opponent path end must lie between RageTotemMinDist
			// and RageTotemMaxDist.
			var pathDist = PathDistance(pos, closestDest);
			if(!WithinRange(pathDist, Data.RageTotemMinDist, Data.RageTotemMaxDist))
			{
				return BAD_WEIGHT_TOO_FAR_TOWER; //too close to the tower
			}

			if (safeDist > BAD_DISTANCE)
			{
				return BAD_WEIGHT_TOO_FAR;
			}

			return safeDist;
		}

		private bool _flagTowerWithinRange(IGod god, Vector3 pos, float radius)
		{
			var flagTowers = GetOtherEntities(god, EntityType.FlagTower);
			for(var i=0; i < flagTowers.Count; i++)
			{
				var closestTowerPos = flagTowers[i];
				// Both ends of the sight line are raised by TowerSeeHeight before CanSeePosition
				// tests it.
				var raise = Vector3.up * Data.TowerSeeHeight;
				if (MathUtil.WithinDistance(closestTowerPos.GetPos(), pos, radius)
					&& CanSeePosition(pos + raise, closestTowerPos.GetPos() + raise))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For each own totem within its range plus 2, steps pos 10% of the remaining way toward
		/// it, up to 10 times, snapping to the ground after each step. For example, starting 6
		/// units from a totem with range 4, the distances are about 5.4, 4.86, 4.37, 3.94 and 3.54,
		/// so the fifth step returns. A step with no ground returns null, and a pos moved by one
		/// totem carries on to the next.
		/// </summary>
		public Vector3? GetPointWithinRageTotem(IGod god, Vector3 pos)
		{
			var ents = GetEntities(god, EntityType.RageTotem);
			foreach (var e in ents)
			{
				var range = e.AttackBattleStats.UnitAttackMaxRange;
				var totemPos = e.Position;
				if (MathUtil.WithinDistance(totemPos, pos, range + 2))
				{
					for (var i = 0; i < 10; i++)
					{
						pos = Vector3.Lerp(pos, totemPos, .1f);
						if (ToGround(ref pos) == false) return null;
						if (MathUtil.WithinDistance(totemPos, pos, range - .2f))
						{
							return pos;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Memoised per seat, and nulled by OnTowerMoved.
		/// </summary>
		public List<TestEntity> GetFrontLineFlagTowers(IGod god)
		{
			var cacheValues = _getCachedValues(god.SeatNumber);
			if (cacheValues.FrontLineFlagTowers == null)
			{
				cacheValues.FrontLineFlagTowers = _getFrontLineFlagTowersUncached(god);
			}
			return cacheValues.FrontLineFlagTowers;
		}

		private List<TestEntity> _getFrontLineFlagTowersUncached(IGod god)
		{
			// For each opponent spawnable border point, god's flag tower nearest by path; Distinct
			// drops repeats, so each tower appears once.
			var result = GetAllSpawnableFlmp(GetOpponent(god))
				.Select(meleePoint => GetClosestFlagTowerByPath(god, meleePoint))
				.Distinct()
				.ToList();
			return result;
		}

		private Dictionary<int, List<Vector3>> _getPointsSplitByRegion()
		{
			// Groups every world grid point under its region id, creating a list the first time an
			// id is seen.
			var pointsSplitByRegion = new Dictionary<int, List<Vector3>>();
			var allPoints = GetAllWorldPoints();
			for (var i=0; i < allPoints.Count; i++)
			{
				var p = allPoints[i];
				var region = m_regionManager.GetRegionId(p);
				if (!pointsSplitByRegion.ContainsKey(region))
				{
					pointsSplitByRegion[region] = new List<Vector3>();
				}
				pointsSplitByRegion[region].Add(p);
			}
			return pointsSplitByRegion;
		}

		/// <summary>
		/// Memoised per god, although the computation does not use god. Only ClearAllCaches drops
		/// it.
		/// </summary>
		public List<Vector3> GetAllFlmp(IGod god)
		{
			List<Vector3> cachedResult;
			if (m_getAllFlmpCache.TryGetValue(god, out cachedResult))
			{
				return cachedResult;
			}
			return m_getAllFlmpCache[god] = _getAllFlmpUncached();
		}

		/// <summary>
		/// Collects world grid points that have a Cross neighbour one GridSize away in another
		/// valid region (-1 counts as none) and are joined to it without a detour. The HashSet
		/// prevents a point being added twice when several neighbours qualify.
		/// </summary>
		private List<Vector3> _getAllFlmpUncached()
		{
			var result = new HashSet<Vector3>();
			var allPoints = GetAllWorldPoints();
			for (var i=0; i < allPoints.Count; i++)
			{
				var p = allPoints[i];
				var region = m_regionManager.GetRegionId(p);
				for (var j=0; j < Cross.Length; j++)
				{
					var neighborWorld = p + Cross[j].ToV3XZ() * m_aiMap.GridSize;
					var neighborRegion = m_regionManager.GetRegionId(neighborWorld);
					if (neighborRegion != -1 && neighborRegion != region)
					{
						var pathDist = PathDistance(neighborWorld, p);
						// A path less than 1.1 times the straight line counts as direct. For
						// example, with GridSize 1, the walk must be shorter than 1.1.
						if (pathDist < Distance(neighborWorld, p) * 1.1f)
						{
							result.Add(p);
						}
					}
				}
			}
			return result.ToList();
		}

		public List<Vector3> GetAllNecroPoints(IGod god)
		{
			List<Vector3> cachedResult;
			if (m_getAllNecroCache.TryGetValue(god, out cachedResult))
			{
				return cachedResult;
			}
			return m_getAllNecroCache[god] = _getAllNecroUncached(god);
		}

		private List<Vector3> _getAllNecroUncached(IGod god)
		{
			var result = new HashSet<Vector3>();
			var allPoints = GetAllWorldPoints();
			for (var i=0; i < allPoints.Count; i++)
			{
				var p = allPoints[i];
				// Keeps only points whose safe distance lies strictly between 5 and 6 and whose
				// cover reaches NecroRequiredCover.
				var safeDist = WeightSafeDistance(god, p);
				if (safeDist > 5 && safeDist < 6)
				{
					var cover = WeightCover(god, p);
					if(cover >= this.Data.NecroRequiredCover)
					{
						result.Add(p);
					}
				}
			}
			return result.ToList();
		}

		/// <summary>
		/// Memoised per seat until ClearCalcs or ClearAllCaches; tower changes alone leave it in
		/// place.
		/// </summary>
		public List<Vector3> GetAllSpawnablePoints(IGod god)
		{
			var cacheValues = _getCachedValues(god.SeatNumber);
			if (cacheValues.SpawnablePoints == null)
			{
				cacheValues.SpawnablePoints = _getAllSpawnablePointsUncached(god);
			}
			return cacheValues.SpawnablePoints;
		}

		private List<Vector3> _getAllSpawnablePointsUncached(IGod god)
		{
			return GetAllWorldPoints().Where(p => CanSpawnAtPos(god, p)).ToList();
		}

		public List<Vector3> GetAllWorldPoints()
		{
			// Passes this instance to the map as its ground tester.
			return GetAIMap().GetAllWorldGridPoints(this);
		}

		public List<VectorI2> GetAllGridPoints()
		{
			return GetAIMap().GetAllGridPoints(this);
		}

		public List<Vector3> GetAllSpawnableFlmp(IGod god)
		{
			var cacheValues = _getCachedValues(god.SeatNumber);
			if (cacheValues.SpawnableFlmp == null)
			{
				cacheValues.SpawnableFlmp = _getAllSpawnableFlmpUncached(god);
			}
			return cacheValues.SpawnableFlmp;
		}

		/// <summary>
		/// Keeps border points where god may spawn that have at least one Cross neighbour where the
		/// opponent may spawn and god may not, so only the edge facing the opponent remains.
		/// </summary>
		private List<Vector3> _getAllSpawnableFlmpUncached(IGod god)
		{
			return GetAllFlmp(god).Where(p =>
				{
					if (CanSpawnAtPos(god, p))
					{
						for (var i = 0; i < Cross.Length; i++)
						{
							var x = Cross[i].x;
							var y = Cross[i].y;
							var marginPos = p + new Vector3(x * GetAIMap().GridSize, 0, y * GetAIMap().GridSize);
							var oppCanSpawnAtMarginPos = CanSpawnAtPos(GetOpponent(god), marginPos);
							var godCanSpawnAtMarginPos = CanSpawnAtPos(god, marginPos);
							if (oppCanSpawnAtMarginPos && !godCanSpawnAtMarginPos)
							{
								return true;
							}
							
						}
					}
					return false;
				}).ToList();
		}

		
		/// <summary>
		/// The paths run from god's front edge to the opponent's towers.
		/// GetFrontLineAttackPaths(GetOpponent(god)) therefore gives the routes by which the
		/// opponent reaches god's towers.
		/// </summary>
		public List<Vector3[]> GetFrontLineAttackPaths(IGod god)
		{
			var cacheValues = _getCachedValues(god.SeatNumber);
			if(cacheValues.FrontLineAttackPaths == null)
			{
				cacheValues.FrontLineAttackPaths = _getFrontLineAttackPaths(god);
			}
			return cacheValues.FrontLineAttackPaths;
		}

		private List<Vector3[]> _getFrontLineAttackPaths(IGod god)
		{
			// Each spawnable border point gets one detailed path to the opponent tower nearest it
			// by path. A missing tower or an empty path throws, so this needs at least one
			// opponent tower and a reachable one.
			return GetAllSpawnableFlmp(god)
				.Select(meleePoint =>
				{
					var tower = GetClosestTowerByPath(GetOpponent(god), meleePoint);
					if (tower == null)
					{
						tower = GetClosestTowerByPath(GetOpponent(god), meleePoint);
						throw new Exception("null tower finding path:" + meleePoint);
					}
		 
					var path = PathToPosDetailed(meleePoint, tower.GetPos());
					if (path.Length == 0)
					{
						throw new Exception("no path from "+(meleePoint)+" to "+tower.GetPos());
					}
					return path;
				})
				.Where(path => path.Length > 0)
				.ToList();
		}

		/// <summary>
		/// Scores a clear spot by how close it is to the midpoint of its best opponent attack path.
		/// A spot that is not clear scores 0.
		/// </summary>
		public float WeightPlaceSpikes(IGod god, Vector3 pos)
		{
			if(ClearSpotToSpawn(god, pos))
			{
				var path = AIUtil.GetMax(GetFrontLineAttackPaths(GetOpponent(god)), p=>_distToPathCenter(p, pos));
				return _distToPathCenter(path, pos);
			}
			return 0;
		}

		/// <summary>
		/// 1 / (1 + distance) to the midpoint of the path. For example, distance 0 gives 1 and
		/// distance 3 gives 0.25.
		/// </summary>
		private float _distToPathCenter(Vector3[] path, Vector3 p)
		{
			var pathlen = PathUtil.PathLength(path);
			var dist = Distance(PathUtil.PointAlongPath(path, pathlen*.5f), p);
			return 1/(1+dist);
		}

		public Vector3? GetClosestPointByPath(List<Vector3> points, Vector3 pos)
		{
			// A strict comparison keeps the earliest point on ties and keeps null when every
			// distance is float.MaxValue.
			Vector3? closestPoint = null;
			var closestDist = float.MaxValue;
			foreach (var p in points)
			{
				var dist = PathDistance(p, pos);
				if (dist < closestDist)
				{
					closestDist = dist;
					closestPoint = p;
				}
			}
			return closestPoint;
		}
		
		public bool ClearSpotToSpawn(IGod god, Vector3 p, float range = CLEAR_SPOT_RANGE)
		{
			// Requires spawn permission and no own entity within range in XZ.
			return CanSpawnAtPos(god, p) && !EntitiesWithinRangeXZ(god, p, range);
		}

		public ChooserWidgetElementData GetCard(CardName cardName)
		{
			return Data.CommonData.GetCardDataByName(cardName);
		}

		public EntityType GetEntityType(CardName cardName)
		{
			return Data.CommonData.GetEntityType(cardName);
		}

		private static readonly float[] s_WeightBattleSim_magic = new float[2];
		private static readonly float[] s_WeightBattleSim_w = new float[2];
		private static readonly float[] s_WeightBattleSim_tw = new float[2];
		/// <summary>
		/// Runs a pooled sim from param.StartEntities, casts every action in the test case for
		/// param.God, then weighs each team by its entities plus capped magic. The seat's weight is
		/// divided by the other seat's weight. The static scratch arrays are shared with
		/// WeightBattleSimNormalization.
		/// </summary>
		public float WeightBattleSim(BattleSimParam param, List<TestEntity>[] workingEntities)
		{
			var gd = param.God;
			var n = param.Normalization;
			// Cast entities from the previous evaluation go back to the pool here.
			s_spawningPool.Reset ();
			
			var stats = _createStatsIfAIDebug();
			var debugStats = param.DebugStats;

			var logger = debugStats?.Logger;
			var sim = CreateBattleSimFromGame(param, stats, logger, workingEntities);
			var gods = m_gods;
			var seat = gd.SeatNumber;

			//get magic
			for (int k=0;k<2;k++)
			{
				// Magic starts from each god's current pool in the live game.
				s_WeightBattleSim_magic[k] = gods[k].MagicPool;
			}

			//cast spells
			var simTestCase = param.SimTestCase;
			for (var i = 0; i < simTestCase.Actions.Count; i++)
			{
				var simAction = simTestCase.Actions[i];
				if (simAction.Card != CardName.Invalid)
				{
					// Every action is cast for param.God. Passing -1 makes the unit count come
					// from the card data.
					sim.AddCast(simAction.Card, simAction.Position, gd, -1, s_spawningPool, simAction.CastTime);
				}
			}
			
			sim.Process();
			


			if (RALRENORDebug.AIDebug)
			{
				DebugInfo = new BattleSimDebugInfo(m_aiMap, sim, stats, gd);
			}
			for (int k=0;k<2;k++)
			{
				// Magic spent or gained in the sim is added, regenerated magic is added when
				// RegenMagic is set, and the total is capped at MAX_MAGIC (12).
				s_WeightBattleSim_magic[k] += sim.Teams[k].MagicDelta;
				if (Data.BattleSimData.RegenMagic)
				{
					var god = gods[k];
					s_WeightBattleSim_magic[k] += sim.TotalSimTime * god.MagicFillRate;
				}
				s_WeightBattleSim_magic[k] = Mathf.Min(MAX_MAGIC, s_WeightBattleSim_magic[k]);
				s_WeightBattleSim_tw[k] = TeamWeight(sim, sim.Teams[k]);
				s_WeightBattleSim_w[k] = s_WeightBattleSim_tw[k] + s_WeightBattleSim_magic[k]*Data.BattleSimData.MagicWeightAdjust;
			}
			
			// seat ^ 1 flips 0 and 1, so this is the calling seat's weight over the opponent's.
			var weightRatio = s_WeightBattleSim_w[seat] / s_WeightBattleSim_w[seat^1];
			// With Normalization 0 the raw ratio is returned. Otherwise the ratio is measured from
			// the baseline, so ratio 1.2, n 1.0, WeightBase 0.5 and WeightMult 2 give 0.9.
			var w = n == 0 ? weightRatio : Data.BattleSimData.WeightBase + (weightRatio - n) * Data.BattleSimData.WeightMult;

			if (logger != null)
			{
				logger.Log($"tw s0:{s_WeightBattleSim_tw[0]} s1:{s_WeightBattleSim_tw[1]}");
				logger.Log(" t0: " + StringUtil.ToCSV(sim.Teams[0].BattleInfos, bi => EntityWeight(sim, bi.Entity).ToString()));
				logger.Log(" t1: " + StringUtil.ToCSV(sim.Teams[1].BattleInfos, bi => EntityWeight(sim, bi.Entity).ToString()));
				logger.Log($"mw s0:{s_WeightBattleSim_magic[0]} s1:{s_WeightBattleSim_magic[1]}");
				logger.Log($"w s0:{s_WeightBattleSim_w[0]} s1:{s_WeightBattleSim_w[1]}");
				logger.Log($"weightRatio:{weightRatio} n:{n}");
				logger.Log($"weight:{weightRatio}");
			}

			if (debugStats != null)
			{
				debugStats.Actions = param.SimTestCase.Actions;
				debugStats.w = w;
				debugStats.tw1 = s_WeightBattleSim_tw[0];
				debugStats.tw2 = s_WeightBattleSim_tw[1];
				debugStats.w1 = s_WeightBattleSim_w[0];
				debugStats.w2 = s_WeightBattleSim_w[1];
				debugStats.weightRatio = weightRatio;
				debugStats.normalization = n;
				debugStats.DebugInfo = DebugInfo;
			}

			return w;
		}

		/// <summary>
		/// The pooled tracker is taken only when AIDebug is on; otherwise null is returned and the
		/// sim runs without stats.
		/// </summary>
		private static BattleStatsTracker _createStatsIfAIDebug()
		{
			BattleStatsTracker stats = null;
			if (RALRENORDebug.AIDebug)
			{
				stats = AICache.BattleStatsTrackerPool.GetObject();
				stats.Reset();
			}

			return stats;
		}

		/// <summary>
		/// Two lists, one per seat, each prefilled with MAX_ENTITY_PER_SIDE placeholder entities.
		/// The sim clones real entities into these slots, so the same buffer can be reused across
		/// evaluations.
		/// </summary>
		public List<TestEntity>[] CreateWorkingEntitiesBuffer()
		{
			var result = new List<TestEntity>[2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new List<TestEntity>(MAX_ENTITY_PER_SIDE);
				for (int j = 0; j < MAX_ENTITY_PER_SIDE; j++)
				{
					result[i].Add(new TestEntity("none"));
				}
			}
			return result;
		}

		/// <summary>
		/// Places each god at its own seat index, so m_gods[k].SeatNumber equals k.
		/// </summary>
		private static IGod[] _createGodArray(IGod god)
		{
			var result = new IGod[2];
			result[god.SeatNumber] = god;
			result[god.GetOpponent().SeatNumber] = god.GetOpponent();
			return result;
		} 

		/// <summary>
		/// Convenience form that runs the baseline sim without stats or a logger and returns only
		/// the ratio.
		/// </summary>
		public float WeightBattleSimNormalization(BattleSimParam param, List<TestEntity>[] workingEntities)
		{
			float n;
			BattleSim sim;
			WeightBattleSimNormalization(param, out n, out sim, null, null, workingEntities);
			return n;
		}

		public void WeightBattleSimNormalization(BattleSimParam param, out float normalization, out BattleSim sim, BattleStatsTracker stats, ILogger logger, List<TestEntity>[] workingEntities)
		{
			// Runs the start state with no casts. Unlike WeightBattleSim, no regenerated magic is
			// added, and the sim is handed back through the out parameter.
			sim = CreateBattleSimFromGame(param, stats, logger, workingEntities);

			sim.Process();
			var w = s_WeightBattleSim_w;
			for (int k=0;k<2;k++)
			{
				var magic = m_gods[k].MagicPool + sim.Teams[k].MagicDelta;
				magic = Mathf.Min(MAX_MAGIC, magic);
				w[k] = TeamWeight(sim, sim.Teams[k]) + magic*Data.BattleSimData.MagicWeightAdjust;
			}

			var seat = param.God.SeatNumber;
			// The baseline ratio for the calling seat, which WeightBattleSim subtracts when it is
			// given as param.Normalization.
			normalization = w[seat] / w[seat ^ 1];
		}

		public BattleSim CreateBattleSimFromGame(BattleSimParam param, BattleStatsTracker stats, ILogger logger, List<TestEntity>[] workingEntities)
		{
			// The sim comes from AICache's pool and is reset with this instance, the stats and the
			// logger before use.
			var sim = AICache.BattleSimPool.GetObject();
			sim.Reset(this, stats, logger);

			var data = Data.BattleSimData;
			// A negative SimTime, such as Reset's -1, means the configured default.
			var t = param.SimTime >= 0 ? param.SimTime : data.SimTime;
			sim.SetTime(t, data.SimDt);
			var startEntities = param.StartEntities;
			_addTestEntities(sim, startEntities, workingEntities);
			if (param.GameInfo != null)
			{
				// The game info is cloned so that the sim's changes do not write back to the
				// caller's copy.
				sim.GameInfo = param.GameInfo.Clone();
			}
			return sim;
		}

		private void _addTestEntities([NotNull] BattleSim sim, List<TestEntity>[] startEntities, List<TestEntity>[] workingEntities)
		{
			if (sim == null) throw new ArgumentNullException(nameof(sim));
			for (var seatIndex = 0; seatIndex < NUM_SEATS; seatIndex++)
			{
				var god = m_gods[seatIndex];
				// A god whose seat does not match its index is logged and still added under the
				// loop index.
				if (seatIndex != god.SeatNumber)
				{
					RALRENORLog.Error("seatIdx:" + seatIndex + " != gd.SeatNumber:" + god.SeatNumber);
				}
				_addTestEntities(god, sim, seatIndex, startEntities[seatIndex], workingEntities[seatIndex]);
			}
		}

		private void _addTestEntities([NotNull] IGod god, [NotNull] BattleSim sim, int teamIndex, [NotNull] List<TestEntity> testEntities, [NotNull] List<TestEntity> workingEntities)
		{
			if (god == null) throw new ArgumentNullException(nameof(god));
			if (sim == null) throw new ArgumentNullException(nameof(sim));
			if (testEntities == null) throw new ArgumentNullException(nameof(testEntities));
			if (workingEntities == null) throw new ArgumentNullException(nameof(workingEntities));

			sim.Teams[teamIndex].Color = god.Color;
			for (int index = 0; index < testEntities.Count; index++)
			{
				// Entity i is cloned into working slot i, so the starting lists are not changed by
				// the sim.
				testEntities[index].CloneInto(workingEntities[index]);
				var entity = workingEntities[index];
				sim.Teams[teamIndex].Add(entity, DEFAULT_SPAWN_TIME);
			}
		}

		public void CastCard(BattleSim sim, CardName cardName, Vector3 p, IGod owner, int numUnits, IObjectPool<TestEntity> pool)
		{
			var cardData = AIUtil.GetCardData(cardName);
			// Spells skip the spawn check; a unit card cast where the owner may not spawn adds
			// nothing.
			if (cardData.IsSpell())
			{
				_castSpellCard(sim, cardData, p, owner);
				return;
			}
			if (CanSpawnAtPos(owner, p))
			{
				CastUnitCard(sim, cardName, p, owner, numUnits, pool);
			}
		}

		private void _castSpellCard(BattleSim sim, ChooserWidgetElementData card, Vector3 position, IGod owner)
		{
			// The card's first prefab must be a Spell, otherwise this cast throws
			// InvalidCastException.
			var spell = (Spell)card.EntityPrefabs[0];
			var statusEffectSpell = spell as StatusEffectSpell;
			var statusEffectAreaSpell = spell as StatusEffectAreaSpell;
			var spellStats = spell.SpellBattleStats;
			var gods = new IGod[]{owner, owner.GetOpponent()};

			if (statusEffectSpell != null)
			{
				// Index 0 applies to the owner's team and index 1 to the opponent's, matching the
				// gods array.
				var statusEffects = new StatusEffect[]{statusEffectSpell.FriendlyStatus, statusEffectSpell.EnemyStatus};
				for (var i = 0; i < statusEffects.Length; i++)
				{
					var statusEffect = statusEffects[i];
					var god = gods[i];
					if (statusEffect != null && statusEffect.AttributeModifiers != null)
					{
						var affected = RALRENOR.Entities.EntityManager.GetEntitiesOfGodWithinRange<TestEntity>(sim.Teams[god.SeatNumber].Entities, position, spellStats.Radius, EntityType.Any, 0f, null, false, null);
						for (var j = 0; j < affected.Count; j++)
						{
							affected[j].AddStatusEffect(statusEffect);
						}
					}
				}
			}

			if (card.CardName == CardName.Fortify)
			{
				// Towers are taken from the cached game entity lists instead of the sim's teams,
				// and each gets one FortifyAttacker cast at its position.
				GetEntitiesWithinRange(owner, EntityType.Tower, position, spellStats.Radius, s_GetEntitiesWithinRange_list);
				foreach (var tower in s_GetEntitiesWithinRange_list)
				{
					CastCard(sim, CardName.FortifyAttacker, tower.Position, owner, 1, s_spawningPool);
				}
			}

			if (statusEffectAreaSpell != null)
			{
				// Adds two area infos, first the friendly one for the owner and then the opponent
				// one.
				var areas = new StatusEffectArea[]{statusEffectAreaSpell.FriendlyStatusEffects, statusEffectAreaSpell.OpponentStatusEffects};
				for (var i = 0; i < areas.Length; i++)
				{
					var area = areas[i];
					var god = gods[i];
					sim.Add(new StatusEffectAreaInfo(area, position, god, spellStats));
				}
			}
		}

		/// <summary>
		/// Each unit tries its formation offset, then half that offset, then the cast point itself.
		/// For example, an offset of 0.5 on x tries castPos + 0.5x, then castPos + 0.25x, then
		/// castPos.
		/// </summary>
		public void CastUnitCard(BattleSim sim, CardName cardName, Vector3 castPos, IGod owner, int numUnits, IObjectPool<TestEntity> pool)
		{
			if (numUnits == -1)
			{
				numUnits = AIUtil.GetCardData(cardName).NumUnits;
			}
			var offsets = _formationOffsets(Data.GetFormation(cardName), numUnits);
			for (var i = 0; i < numUnits; i++)
			{
				var pos = offsets[i] + castPos;
				if (!CanSpawnAtPos(owner, pos))
				{
					pos = (pos + castPos) * .5f;
				}
				if (!CanSpawnAtPos(owner, pos))
				{
					pos = castPos;
				}
				var entity = TestEntity.Create(cardName, pos, owner, pool);
				// The spawn time is the sim's current time, and the unit joins its owner's team
				// with a start time of 0.
				entity.RuntimeData.SpawnTime = sim.CurrentTime;
				sim.Teams[owner.SeatNumber].Add(entity, 0f);
				sim.CheckForSpawnEffect(entity);
			}
		}

		/// <summary>
		/// With a formation, the cached formation positions are copied in full, whatever count is.
		/// Without one, count offsets cycle through center, right, left, up and down at 0.25 units.
		/// The returned list is shared and overwritten by the next call.
		/// </summary>
		public List<Vector3> _formationOffsets(Formation formation, int count)
		{
			m_formationOffsets.Clear();
			if (formation != null)
			{
				var positions = m_formationCache.GetFormationPos(formation);
				for (var i = 0; i < positions.Count; i++)
				{
					m_formationOffsets.Add(positions[i]);
				}
			}
			else
			{
				for (var i = 0; i < count; i++)
				{
					m_formationOffsets.Add(CrossWithCenter[i % CrossWithCenter.Length].ToV3XZ() * SILLY_FORMATION_OFFSET);
				}
			}
			return m_formationOffsets;
		}

		/// <summary>
		/// Input for one sim evaluation; Reset restores the defaults so that a pooled parameter can
		/// be reused.
		/// </summary>
		public class BattleSimParam
		{
			/// <summary>
			/// -1 tells CreateBattleSimFromGame to use the configured sim time.
			/// </summary>
			public float SimTime = -1;
			public IGod God;
			public BattleSimBulkTester.SimTestCase SimTestCase;
			/// <summary>
			/// 0 makes WeightBattleSim return the raw weight ratio.
			/// </summary>
			public float Normalization;
			public List<TestEntity>[] StartEntities;
			public SimGameInfo GameInfo;
			public BattleSimStats DebugStats;

			public void Reset()
			{
				God = null;
				SimTime = -1;
				SimTestCase = null;
				Normalization = 0;
				StartEntities = null;
				GameInfo = null;
				DebugStats = null;
			}
		}

		public class BattleSimStats
		{
			public List<SimAction> Actions;
			public float w;
			public float tw1;
			public float tw2;
			public float w1;
			public float w2;
			public float weightRatio;
			public float normalization;
			public CachedLogger Logger;
			public IDebugInfo DebugInfo;
			/// <summary>
			/// Lists the actions and the weight, and appends the cast times only when their joined
			/// text is not exactly "0.0".
			/// </summary>
			public string ToString(bool abbreviateNames=false)
			{
				var delay = StringUtil.ToCSV(Actions.Select(a=>a.CastTime.ToString("F1")), null);
				var s = "["+StringUtil.ToCSV(Actions, a=>a.ToString(abbreviateNames))+"] w:" + w.ToString("F2");
				var actionStr =  delay == "0.0" ? s : s + " t:" + delay;
				return actionStr;
			}
		}

		public class BattleSimDebugInfo : IDebugInfo
		{
			private readonly AIMapData m_aiMap;
			private BattleSim m_battleSim;
			private readonly BattleStatsTracker m_stats;
			private readonly IGod m_god;

			public BattleSimDebugInfo(AIMapData aiMap, BattleSim battleSim, BattleStatsTracker stats, IGod god)
			{
				m_aiMap = aiMap;
				m_battleSim = battleSim;
				m_stats = stats;
				m_god = god;
			}

			public void DrawGizmos()
			{
			}
		}

		public interface IDebugInfo
		{
			void DrawGizmos();
		}

		/// <summary>
		/// Lazily filled per-seat results. A null list field means "not computed yet", and several
		/// event methods null them to force a recompute.
		/// </summary>
		public class GodCacheValues
		{
			public IGod God;
			public IGod Opponent;
			public List<TestEntity> Towers;
			public List<TestEntity> FlagTowers;
			public List<TestEntity> FrontLineFlagTowers;
			public List<Vector3> SpawnablePoints;
			public List<Vector3> SpawnableFlmp;
			public List<Vector3[]> FrontLineAttackPaths;
			public List<Vector3> FrontLineTerminus;

			/// <summary>
			/// Spawn permission for every grid cell, indexed by grid coordinate plus MAX_HALF_GRID.
			/// </summary>
			public bool[,] CanSpawnMap = new bool[34, 34];
			public Func<Vector3, float> s_weightAssassinationPosFunc;

			public class MapPoint
			{
				public bool? CanSpawn;
			}

			/// <summary>
			/// Only the first call per instance does any work: it records the god and its opponent
			/// and fills the spawn map. Later calls, even with another god, change nothing.
			/// </summary>
			public void SetGod(IGod god, AITactics tactics)
			{
				if (God == null)
				{
					God = god;
					Opponent = God.GetOpponent();
					//initialize the points!
					_fillCanSpawn(tactics);
				}
			}

			/// <summary>
			/// Converts each cell index back to grid coordinates by subtracting MAX_HALF_GRID and
			/// asks the uncached spawn check, which comes to 34 × 34 = 1156 region queries.
			/// </summary>
			private void _fillCanSpawn(AITactics tactics)
			{
				var spawnMap = CanSpawnMap;
				var aiMap = tactics.m_aiMap;
				for (var gridX = 0; gridX < spawnMap.GetLength(0); gridX++)
				{
					for (var gridY = 0; gridY < spawnMap.GetLength(1); gridY++)
					{
						var pos = aiMap.GridToWorld(gridX-MAX_HALF_GRID, gridY-MAX_HALF_GRID);
						spawnMap[gridX, gridY] = tactics._canSpawnAtPosUncached(God, pos);
					}
				}
			}
		}

		/// <summary>
		/// All memoised state lives in this one object, so ClearAllCaches can drop everything by
		/// replacing it.
		/// </summary>
		private AITacticsCache m_cache = new AITacticsCache();

		/// <summary>
		/// The properties below forward to m_cache, so callers keep working after m_cache is
		/// replaced.
		/// </summary>
		public GodCacheValues[] m_godCache
		{
			get { return m_cache.m_godCache; }
			set { m_cache.m_godCache = value; }
		}

		private Dictionary<int, float> m_coverWeights
		{
			get { return m_cache.m_coverWeights; }
		}

		private Dictionary<int, List<TestEntity>> m_entityCache
		{
			get { return m_cache.m_entityCache; }
		}
		private Dictionary<int, bool> m_canSpawnAtPosKeyCache
		{
			get { return m_cache.m_canSpawnUnitsAtPosKeyCache; }
		}

		private Dictionary<int, Vector3?> m_getInFrontTowerPosCache
		{
			get { return m_cache.m_getInFrontTowerPos; }
		}

		private Dictionary<int, float> m_getDistToOppMeleePoint
		{
			get { return m_cache.m_getDistToOppMeleePoint; }
		}
		private Dictionary<int, float> m_weightPathWithinRangeElecCached
		{
			get { return m_cache.m_weightPathWithinRangeElecCached; }
		}
		private Dictionary<int, bool> m_sightBlockedByTowerCache
		{
			get { return m_cache.m_sightBlockedByTowerCache; }
		}
		private Dictionary<int, TestEntity> m_getClosestTowerByPath
		{
			get { return m_cache.m_getClosestTowerByPath; }
		}

		private Dictionary<int, TestEntity> m_getClosestFlagTowerByPath
		{
			get { return m_cache.m_getClosestFlagTowerByPath; }
		}

		private Dictionary<IGod, List<Vector3>> m_getAllFlmpCache
		{
			get { return m_cache.m_getAllFlmpCache; }
		}

		private Dictionary<IGod, List<Vector3>> m_getAllNecroCache
		{
			get { return m_cache.m_getAllNecroCache; }
		}

		/// <summary>
		/// Fresh dictionaries and two empty GodCacheValues. Int keys come from the _getKey
		/// overloads, and the god-keyed dictionaries use the IGod itself.
		/// </summary>
		private class AITacticsCache
		{
			public GodCacheValues[] m_godCache = new GodCacheValues[]{new GodCacheValues(), new GodCacheValues()};
			public Dictionary<int, float> m_coverWeights = new Dictionary<int, float>();
			public Dictionary<int, List<TestEntity>> m_entityCache = new Dictionary<int, List<TestEntity>>();
			public Dictionary<int, bool> m_canSpawnUnitsAtPosKeyCache = new Dictionary<int, bool>();
			public Dictionary<int, Vector3?> m_getInFrontTowerPos = new Dictionary<int, Vector3?>(200); //key is seat
			public Dictionary<int, float> m_getDistToOppMeleePoint = new Dictionary<int, float>(200);
			public Dictionary<int, float> m_weightPathWithinRangeElecCached = new Dictionary<int, float>(200);
			public Dictionary<int, bool> m_sightBlockedByTowerCache = new Dictionary<int, bool>(200);
			public Dictionary<int, TestEntity> m_getClosestTowerByPath = new Dictionary<int, TestEntity>(200);
			public Dictionary<int, TestEntity> m_getClosestFlagTowerByPath = new Dictionary<int, TestEntity>(200);
			public Dictionary<IGod, List<Vector3>> m_getAllFlmpCache = new Dictionary<IGod, List<Vector3>>(200);
			public Dictionary<IGod, List<Vector3>> m_getAllNecroCache = new Dictionary<IGod, List<Vector3>>(200);
		}

		/// <summary>
		/// Calls are compiled out unless FILE_LOG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("FILE_LOG")]
		public static void FileLog(object s)
		{
		}

		[System.Diagnostics.Conditional("FILE_LOG")]
		public static void FileLog(object o, object s)
		{
		}

		public static void OpenLogFile()
		{
		}
		public string StartLog(string identifier)
		{
			return "";
		}

		public static AIErrorTracker ErrorTracker = new AIErrorTracker();

		/// <summary>
		/// Throws only while AIDebug is on; otherwise the message is dropped.
		/// </summary>
		private void _logCriticalError(string s)
		{
			if(RALRENORDebug.AIDebug)
			{
				throw new Exception(s);
			}
		}

		public float TeamWeight(BattleSim sim, BattleSim.BattleSimTeam bt)
		{
			// Starting at 1 means an empty team weighs 1, which keeps the ratio in WeightBattleSim
			// from dividing by zero while entity weights stay non-negative.
			var e = 1f;
			foreach (var element in bt.BattleInfos)
				e += EntityWeight(sim, element.Entity);
			return e;
		}

		/// <summary>
		/// Value is a cost share mapped by remaining health plus a fixed inherent value per kind.
		/// For example, a card costing 6 with 3 units gives a cost of 2; at WeightCostBaseMult 1
		/// and half health this maps toward 1, and adding an inherent 0.5 gives 1.5. Necromancers
		/// and necro spawns are then halved.
		/// </summary>
		public static float BaseEntityWeight(TestEntity e, BattleSimData data)
		{
			var elemTypeUnit = e.IsA(EntityType.Unit);
			var elemTypeTrap = e.IsA(EntityType.Trap);
			float inherentValue = elemTypeUnit ? data.UnitInherentValue : data.NonunitInherentValue;

			var name = e.Name;
			// Necro spawns are costed as skeletons, while the skeleton branch below still tests
			// the entity's own name.
			if (name == CardName.Necro_Spawn) name = CardName.Skeleton;

			float cost;
			if (name == CardName.FlagTower)
			{
				cost = data.WeightFlagTowerCardCost;
				inherentValue += data.FlagTowerAdjust;
			}
			else if (name == CardName.FortifyAttacker)
			{
				cost = data.WeightFortifyAttackerCost;
			}
			else
			{
				var cardData = AIUtil.GetCardData(name);
				// The owner's card cost is split evenly across the units the card creates.
				cost = e.OwnerGod.GetCardCost(name) / cardData.NumUnits; //LOOK - magic number - portion by cost of scrubs
			}

			if (name == CardName.Hulk)
			{
				cost += data.WeightHulkBonus;
			}
			
			if (elemTypeTrap) cost *= data.WeightTrapMult;
			cost = cost * data.WeightCostBaseMult;

			// A trap's health is its number of uses, and a cocooned entity uses its cocoon health
			// instead.
			float maxHealth = elemTypeTrap ? e.AttackBattleStats.NumUses : e.AttackBattleStats.InitialHealth();
			if (e.RuntimeData.Cocooned) maxHealth = e.AttackBattleStats.CocoonHealth;
			float result;
			if (e.Name == CardName.Skeleton)
			{
				// Skeletons map health onto the range from inherent value to cost and get no
				// separate inherent value.
				cost = MathUtil.MapToRange(e.Health, 0, maxHealth, inherentValue, cost, true);
				result = Mathf.Max(cost, 0f);
			}
			else
			{
				cost = MathUtil.MapToRange(e.Health, 0, maxHealth, 0, cost, true);
				result = Mathf.Max(cost, 0f) + inherentValue;
			}

			//half of necro spawns, necromancers
			if (name == CardName.Necromancer
				|| name == CardName.Necro_Spawn)
			{
				result *= 0.5f;
			}
			return result;
		}

		/// <summary>
		/// Base weight plus a bonus for imminent damage to the current target, where damage is
		/// clamped to the target's remaining health. A unit that is moving adds damage × 0.02 /
		/// (distance + 1), and one in range adds damage × 0.05 / (time until attack + 1). For
		/// example, 10 damage at distance 4 adds 0.04.
		/// </summary>
		public float EntityWeightFirstAttack(Sim.BattleSim sim, TestEntity e)
		{
			//base weight for each unit
			var data = Data.BattleSimData;
			float baseWeight = BaseEntityWeight(e, data);

			var stateValue = 0f;
			{
				var target = sim.GetTarget(e);
				if (target != null)
				{
					// Projectile attackers are skipped against targets that ignore projectiles.
					if(!target.CurrentKeywordStats.IgnoreProjectiles || !e.IsProjectileAttack)
					{
						var damage = 0f;
						if(target.Health > 0) //the target is dead, and hasn't been cleaned up yet
						{
							//how much damage potential is being done?
							//always apply
							damage = e.DamageAgainst(target);
							damage = Mathf.Clamp(damage,0, target.Health);
						}

						//if < 4 away, apply
						if (e.Speed > 0)
						{
							var distToAttack = sim.DistToAttack(e);
							stateValue += damage *.02f / (distToAttack + 1);
						}
						//if == 0 away, apply
						if (BattleSim.WithinRangeToTarget(e, target))
						{
							var timeUntilAttack = sim.TimeUntilAttack(e);
							stateValue += damage * .05f / (timeUntilAttack + 1);
						}

						if (stateValue < 0)
						{
							_logCriticalError(
								"nothing should have a negative weight - 1"
									.AddDebug("baseWeight", baseWeight)
									.AddDebug("stateValue", stateValue)
									.AddDebug("e.DamageAgainst(target)", e.DamageAgainst(target))
									.AddDebug("sim.DistToAttack(e)", sim.DistToAttack(e))
									.AddDebug("sim.TimeUntilAttack(e)", sim.TimeUntilAttack(e))
									.AddDebug("damage", damage));
						}
					}
				}
			}

			var e2 = baseWeight + stateValue;
			if (baseWeight + stateValue < 0)
			{
				_logCriticalError("nothing should have a negative weight - 2"
					.AddDebug("baseWeight", baseWeight)
					.AddDebug("stateValue", stateValue));
			}
			return e2;
		}
		
		public float EntityWeight(Sim.BattleSim sim, TestEntity e)
		{
			// A destroyed entity weighs 0. The data flag chooses between the first-attack and dps
			// models.
			if (e.IsDestroyed()) return 0;
			if (!Data.WeightUseDps) return EntityWeightFirstAttack(sim, e);
			return EntityWeightDps(sim, e);
		}


		/// <summary>
		/// Adds damage only against a live tower target. The damage is dps over the look-ahead time
		/// left after walking into range, clamped to the tower's health and scaled by
		/// WeightDpsMult.
		/// </summary>
		public float EntityWeightDps(Sim.BattleSim sim, TestEntity e)
		{
			//base weight for each unit
			var data = Data.BattleSimData;
			float baseWeight = BaseEntityWeight(e, data);

			var stateValue = 0f;
			var target = sim.GetTarget(e);
			if (target != null && target.Health > 0 && target.IsA(EntityType.Tower))
			{
				if(!target.CurrentKeywordStats.IgnoreProjectiles || !e.IsProjectileAttack)
				{
					var lookAheadTime = data.DamageLookAheadTime;
					if (e.Speed > 0)
					{
						var timeUntilAtRange = sim.TimeTillWithinRange(e);
						// When reaching range takes longer than the look-ahead, this goes negative
						// and the clamp below turns it into 0 damage.
						lookAheadTime -= timeUntilAtRange;
					}
					else if (!BattleSim.WithinRangeToTarget(e, target))
					{
						lookAheadTime = 0; //entity can't damage
					}

					if (e.Name == CardName.Bomber)
					{
						// Bombers count at most BomberMaxDamageLookAhead seconds of damage.
						lookAheadTime = Mathf.Min(lookAheadTime, data.BomberMaxDamageLookAhead);
					}
					//apply fallout to tower attack
					var damageReduction = target.GetMaxAttribute(AttributeModifier.ModifierType.DamageReduction);
					// Armor is the amount of the target's largest DamageReduction modifier, or 0
					// without one.
					var armor = damageReduction != null ? damageReduction.Amount : 0;

					// For example, dps 5 over 2 seconds gives 10, which is clamped to a tower with
					// 8 health, so the value is 8.
					stateValue = Mathf.Clamp(EntityDps(e, target.GetEntityType(), armor) * lookAheadTime, 0, target.Health);
					stateValue *= Data.WeightDpsMult;
				}
			}

			var e2 = baseWeight + stateValue;
			if (baseWeight + stateValue < 0)
			{
				_logCriticalError("nothing should have a negative weight"
					.AddDebug("baseWeight", baseWeight)
					.AddDebug("stateValue", stateValue));
			}
			return e2;
		}
		/// <summary>
		/// Damage minus armor, floored at 0, divided by the attack interval sped up by status
		/// effects. For example, 12 damage, armor 2, a 2-second interval and a speed multiplier of
		/// 1.25 give 10 / 1.6 = 6.25.
		/// </summary>
		public static float EntityDps(TestEntity e, EntityType target, float armor)
		{
			var attackDamage = e.DamageAgainst(target);
			attackDamage = Mathf.Max(0, attackDamage - armor);
			var timeBetweenAttacks = e.AttackBattleStats.TimeBetweenAttacksAvg;
			//this isn't fallout! that is BattleSim's responsibility
			float speedMult = 1;
			Sim.BattleSim._applyAttackSpeedStatusEffectModifier(e, ref speedMult);
			timeBetweenAttacks /= speedMult;
			return attackDamage / timeBetweenAttacks;
		}

		// use this to also account for time it takes for the attack animation to start hitting, but not when you want to see dps to scale unit selection weights
		// doing it that way causes the AI to go only for all targets over flag towers rather than making any target choice
		public float EntityDpsAccurate(TestEntity e, EntityType target, float armor)
		{
			// Same as EntityDps except that the interval includes the attack animation length from
			// TimeBetweenAttacksAccurate.
			var attackDamage = e.DamageAgainst(target);
			attackDamage = Mathf.Max(0, attackDamage - armor);
			var timeBetweenAttacks = TimeBetweenAttacksAccurate(e);
			//this isn't fallout! that is BattleSim's responsibility
			float speedMult = 1;
			Sim.BattleSim._applyAttackSpeedStatusEffectModifier(e, ref speedMult);
			timeBetweenAttacks /= speedMult;
			return attackDamage / timeBetweenAttacks;
		}

		public static float TimeBetweenAttacksAccurate(TestEntity e)
		{
			// Adds the entity's average attack animation length when it is positive.
			var timeBetweenAttacks = e.AttackBattleStats.TimeBetweenAttacksAvg;
			var animationTime = AITacticsData.EntityExtraData.GetData(e.Name).AvgAttackLength;
			if(animationTime > 0)
				timeBetweenAttacks = timeBetweenAttacks + animationTime;
			return timeBetweenAttacks;
		}

		public static float AnimTimeTillDamage(CardName cardName)
		{
			// A non-positive recorded time is reported as 0.
			var timeTillDamage = AITacticsData.EntityExtraData.GetData(cardName).AvgAttackTime;
			if(timeTillDamage > 0)
				return timeTillDamage;
			return 0;
		}
		
		private static readonly List<RALRENOR.Entities.Entity> s_createTestEntitiesEntityList = new List<RALRENOR.Entities.Entity>(128);

		/// <summary>
		/// Converts the live game god's entities into pooled test entities owned by owner, and
		/// registers each pair with the target patcher. testEntities is cleared first.
		/// </summary>
		public static void _createTestEntities(God god, IGod owner, EntityTargetPatcher targetPatcher, List<TestEntity> testEntities)
		{
			testEntities.Clear();
			s_createTestEntitiesEntityList.Clear();
			RALRENOR.Entities.EntityManager.Instance.GetEntitiesOfGod(s_createTestEntitiesEntityList, god, EntityType.Any, null);
			
			var entities = s_createTestEntitiesEntityList;
			for (int index = 0; index < entities.Count; index++)
			{
				var entity = entities[index];
				var testEntity = TestEntity.Create(entity, owner, AICache.MainTestEntityPool);
				targetPatcher.AddEntity(god, entity, testEntity);
				testEntities.Add(testEntity);
			}
		}

		/// <summary>
		/// Clones god's cached entities into the working slots in order and lists the clones in
		/// result. The working list needs at least as many slots as god has entities.
		/// </summary>
		public void _createTestEntities(IGod god, List<TestEntity> workingEntities, List<TestEntity> result)
		{
			var entities = GetEntities(god);
			result.Clear();
			for (int index = 0; index < entities.Count; index++)
			{
				var entity = entities[index];
				entity.CloneInto(workingEntities[index]);
				result.Add(workingEntities[index]);
			}
		}

		public void CreateTestEntitiesWithOpponent(IGod god, List<TestEntity>[] workingEntities, List<TestEntity>[] result)
		{
			// Fills each seat's result from that seat's own working buffer, so the two seats never
			// share slots.
			var opp = god.GetOpponent();
			_createTestEntities(god, workingEntities[god.SeatNumber], result[god.SeatNumber]);
			_createTestEntities(opp, workingEntities[opp.SeatNumber], result[opp.SeatNumber]);
		}

		public List<TestEntity> GetTowers()
		{
			// Rebuilt both when null and when empty, so a map with no towers queries the entity
			// lists on every call.
			if (m_towers == null || m_towers.Count == 0)
			{
				m_towers = new List<TestEntity>();
				m_towers.AddRange(GetEntities(m_anyGod, EntityType.Tower));
				m_towers.AddRange(GetEntities(m_anyGod.GetOpponent(), EntityType.Tower));
			}
			return m_towers;
		}

		public List<TestEntity> GetTowers(IGod god)
		{
			// Memoised per seat. OnTowerMoved keeps it, and ClearCalcs drops it by replacing the
			// GodCacheValues.
			var values = _getCachedValues(god.SeatNumber);
			if(values.Towers != null) return values.Towers;
			return values.Towers = GetEntities(god, EntityType.Tower).ToList();
		}

		public List<TestEntity> GetFlagTowers(IGod god)
		{
			var values = _getCachedValues(god.SeatNumber);
			if (values.FlagTowers != null) return values.FlagTowers;
			return values.FlagTowers = GetEntities(god, EntityType.FlagTower).ToList();
		}

		public Vector3[] GetPathToClosestOppTower(IGod god, Vector3 pos)
		{
			return GetPathToClosestTower(GetOpponent(god), pos);
		}

		public Vector3[] GetPathToClosestTower(IGod god, Vector3 pos)
		{
			var closestDest = GetClosestTowerByPath(god, pos);
			// Returns null when god has no towers.
			if (closestDest == null) return null;

			var path = PathToPos(pos, closestDest.GetPos());
			return path;
		}


		private void _getAttackersOfPoint(IGod god, Vector3 point, HashSet<TestEntity> attackers)
		{
			// Collects god's entities whose effective reach covers point. A projectile attacker is
			// measured from its position raised by its vertical offset.
			attackers.Clear();
			var shouldAddEntities = GetEntities(god);
			for (var index = 0; index < shouldAddEntities.Count; index++)
			{
				var testEntity = shouldAddEntities[index];
				float effectiveRange = _getAttackerEffectiveRange(testEntity);

				var pos = testEntity.GetPos();
				if(testEntity.IsProjectileAttack)
				{
					pos += testEntity.RuntimeData.VerticalOffset*Vector3.up;
				}


				if (MathUtil.WithinDistance(point, pos, effectiveRange))
				{
					attackers.Add(testEntity);
				}
			}
		}

		private float _getAttackerEffectiveRange(TestEntity e)
		{
			// For example, a unit range of 3, a tower range of 2 and speed 1.5 give max(3, 2) + 3
			// = 6.
			var effectiveRange = Mathf.Max(e.AttackBattleStats.UnitAttackMaxRange, e.AttackBattleStats.TowerAttackMaxRange) + e.Speed * 2;
			return effectiveRange;
		}

		public TestEntity GetClosestTowerByPath(IGod god, Vector3 v)
		{
			TestEntity e;
			// Keyed by seat and the query point's x and z, and cleared by OnTowerMoved.
			int key = _getKey(god, v);
			if(m_getClosestTowerByPath.TryGetValue(key, out e))
			{
				return e;
			}
			return m_getClosestTowerByPath[key] = _getClosestTowerByPathUncached(god, v);
		}

		private TestEntity _getClosestTowerByPathUncached(IGod god, Vector3 v)
		{
			// Orders god's towers by walking distance to v; returns null when there are none.
			return GetTowers(god).OrderBy(t => PathDistance(t.GetPos(), v)).FirstOrDefault();
		}

		public TestEntity GetClosestFlagTowerByPath(IGod god, Vector3 v)
		{
			TestEntity e;
			int key = _getKey(god, v);
			if(m_getClosestFlagTowerByPath.TryGetValue(key, out e))
			{
				return e;
			}
			return m_getClosestFlagTowerByPath[key] = _getClosestFlagTowerByPathUncached(god, v);
		}

		private TestEntity _getClosestFlagTowerByPathUncached(IGod god, Vector3 v)
		{
			return GetFlagTowers(god).OrderBy(t => PathDistance(t.GetPos(), v)).FirstOrDefault();
		}

		private List<TestEntity> m_threatsShields = new List<TestEntity>(MAX_ENTITY_PER_SIDE);

		public Vector3? GetStrongThreatInterceptionFirstPoint(IGod god)
		{
			// Strong threats come from the opponent. The first whose position yields a cross spot
			// for god wins.
			_getStrongThreats(GetOpponent(god), ref m_threatsShields);
			for (int i = 0; i < m_threatsShields.Count; i++)
			{
				var threat = m_threatsShields[i];
				// Looks for a pair of opposite spots 0.6 units either side of the threat.
				var pos = GetCrossPos(god, threat.GetPos(), .6f);
				if (pos != null) return pos.Value;
			}
			return null;
		}
		public Vector3? GetStrongThreatInterceptionFlankPos(IGod god)
		{
			_getStrongThreats(GetOpponent(god), ref m_threatsShields);
			for (int i = 0; i < m_threatsShields.Count; i++)
			{
				// The meat-shield list is refreshed for every threat, although its contents do not
				// depend on the threat.
				GetMeatShields(god, ref m_meatShields);
				for (int j = 0; j < m_meatShields.Count; j++)
				{
					var shield = m_meatShields[j];
					var threat = m_threatsShields[i];
					Vector3 pos;
					// A god unit within 2 units of the threat serves as the other side of the
					// flank.
					if (WithinDistance(shield, threat, 2) &&
						GetFlankPos(god, threat.GetPos(), shield, .6f, out pos))
					{
						return pos;
					}
				}
			}
			return null;
		}

		public bool WithinDistance(TestEntity e1, TestEntity e2, float range)
		{
			return MathUtil.WithinDistance(e1.GetPos(), e2.GetPos(), range);
		}

		private void _getStrongThreats(IGod god, ref List<TestEntity> result)
		{
			// Strong means a unit with more than 50 health, a maximum unit attack strength above
			// 20 and area damage.
			GetEntities(god, EntityType.Unit,
				e => e.Health > 50 && e.AttackBattleStats.UnitAttackStrengthMax > 20 && e.IsAoe, ref result);
		}

		List<TestEntity> m_meatShields = new List<TestEntity>(MAX_ENTITY_PER_SIDE);

		private void GetMeatShields(IGod god, ref List<TestEntity> result)
		{
			// Any of god's units with more than 100 health counts as a meat shield.
			GetEntities(god, EntityType.Unit,
				e => e.Health > 100, ref result);
		}


		/// <summary>
		/// Needs spawn permission at p itself. It then tries 8 headings across half a circle, each
		/// giving a point and its mirror at radius. Both points must be grounded, spawnable and
		/// reachable from p by paths shorter than 1.1 × radius, and then the first point of the
		/// pair is returned.
		/// </summary>
		public Vector3? GetCrossPos(IGod god, Vector3 p, float radius)
		{
			//nw,ne,sw,se
			if (CanSpawnAtPos(god, p) == false)
			{
				return null;
			}

			for (var index = 0; index < 8; index++)
			{
				// index / 8 × π covers 0 to 7π/8; the mirrored point covers the other half of the
				// circle.
				Vector3 pos = MathUtil.UnitVXZFromRadian(index / 8f * Mathf.PI) * radius;
				var left = ToGround(p + pos);
				var right = ToGround(p - pos);
				if (CanSpawnAtPos(god, left) == false
					|| CanSpawnAtPos(god, right) == false)
				{
					continue;
				}
				var pathDistanceLeft = PathDistance(left.Value, p);
				var pathDistanceRight = PathDistance(right.Value, p);
				if (pathDistanceLeft < radius * 1.1f &&
					pathDistanceRight < radius * 1.1f)
				{
					return left;
				}
			}
			return null;
		}

		private static readonly Vector3[] s_EvenGroundList = new Vector3[2];

		/// <summary>
		/// Fills a static two-element array, so concurrent callers would overwrite each other's
		/// points.
		/// </summary>
		public bool EvenGround(float maxDiff, Vector3 pos1, Vector3 pos2)
		{
			var lowest = float.MaxValue;
			var highest = float.MinValue;
			s_EvenGroundList[0] = pos1;
			s_EvenGroundList[1] = pos2;

			for (int i = 0; i < s_EvenGroundList.Length; i++)
			{
				var p = s_EvenGroundList[i];
				lowest = Mathf.Min(lowest, p.y);
				highest = Mathf.Max(highest, p.y);
			}
			return Mathf.Abs(lowest - highest) <= maxDiff;
		}

		/// <summary>
		/// Any null position makes the ground count as uneven. With no positions at all, the spread
		/// overflows to infinity and the result is false.
		/// </summary>
		public bool EvenGround(float maxDiff, params Vector3?[] pos)
		{
			var lowest = float.MaxValue;
			var highest = float.MinValue;
			foreach (var p in pos)
			{
				if (p == null) return false;
				lowest = Mathf.Min(lowest, p.Value.y);
				highest = Mathf.Max(highest, p.Value.y);
			}
			return Mathf.Abs(lowest - highest) <= maxDiff;
		}
		static readonly float[] s_GetFlankPos_angles = { 0, -45, 45 };
		/// <summary>
		/// Walks away from otherFlanker through p, trying straight ahead and then ±45°, at radius
		/// from p. Accepts the first spot where god may spawn and whose height is within
		/// EVEN_GROUND_DIFF of p. On failure it sets result to p and returns false.
		/// </summary>
		public bool GetFlankPos(IGod god, Vector3 p, TestEntity otherFlanker, float radius, out Vector3 result)
		{
			var awayDir = (p - otherFlanker.GetPos()).normalized;
			for (var i = 0; i < s_GetFlankPos_angles.Length; i++)
			{
				//higher amount (out of 360) gives a larger formation
				//smaller amount gives them a yoked jump, larger amounts gives them better range
				var angle = s_GetFlankPos_angles[i];
				var q = Quaternion.AngleAxis(angle, Vector3.up);
				var dir = q * awayDir;
				var pos = p + dir * radius;
				if (CanSpawnAtPos(god, pos))
				{
					if (EvenGround(EVEN_GROUND_DIFF, pos, p))
					{
						result = pos;
						return true;
					}
				}
			}
			result = p;
			return false;
		}

		//from all src, draw a calm and serene line to dest
		public Vector3[] PathToPos(Vector3 from, Vector3 to)
		{
			return PathUtil.PathToPos(from, to);
		}

		/// <summary>
		/// Paths to the four grid corners around the destination and blends them, so the end point
		/// tracks the exact destination between grid points. If any corner path is empty, it falls
		/// back to the plain path.
		/// </summary>
		public Vector3[] PathToPosDetailed(Vector3 from, Vector3 to, int steps=10)
		{
			var result = new Vector3[4];
			Vector2[] weights;
			GetGridPos(m_aiMap, to, out result[0], out result[1], out result[2], out result[3], out weights);
			var paths = new Vector3[4][];
			for (var i = 0; i < result.Length; i++)
			{
				var pos = result[i];
				paths[i] = PathToPos(from, pos);
				if (paths[i].Length == 0)
				{
					return PathToPos(from, to);
				}
			}
			return MergePaths(steps, weights, paths);
		}

		/// <summary>
		/// Samples each path at steps evenly spaced fractions from 0 to 1, e.g. 0, 1/9, … 1 for 10
		/// steps, and blends the samples per axis using the corner weights.
		/// </summary>
		public static Vector3[] MergePaths(int steps, Vector2[] weights, params Vector3[][] paths)
		{
			var result = new List<Vector3>();
			for (int segment = 0; segment < (steps); segment++)
			{
				var t = (float)segment / (float)(steps - 1);
				var w = Vector3.zero;
				for (int pathIndex = 0; pathIndex < paths.Length; pathIndex++)
				{
					var p2 = RALRENOR.Pathfinding.PathUtil.PointAlongPathT(paths[pathIndex], t);
					var weightVector = new Vector2(weights[pathIndex].x, weights[pathIndex].y);
					w += new Vector3(p2.x* weightVector.x, p2.y, p2.z* weightVector.y);
				}
				// Each axis's four weights sum to 2, which is why x and z are halved. Height has
				// no weights and is a plain average.
				w.x *= .5f;
				w.y /= paths.Length;
				w.z *= .5f;
				result.Add(w);
			}
			return result.ToArray();
		}

		//LOOK - this one more than the others demonstrates how poorly this whole function was planned
		//(confused if this should return ground-level, ground-changing, or flying-gridpoints)
		public static void GetGridPos(AIMapData m_aiMap, Vector3 pos,  out Vector3 TL, out Vector3 TR, out Vector3 BL, out Vector3 BR, out Vector2[] weights)
		{
			// Finds the four grid corners around pos and per-axis blend weights. For example, grid
			// position (2.25, 3.5) gives corners at x 2 and 3 and y 3 and 4, with fractions (0.25,
			// 0.5). When a coordinate is already whole, floor and ceiling coincide.
			var v = m_aiMap.WorldToGridF(pos);
			var v2 = new VectorI2(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
			var v3 = new VectorI2(Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.y));
			TL = m_aiMap.GridToWorld(v2.X, v3.Y);
			TR = m_aiMap.GridToWorld(v3.X, v3.Y);
			BL = m_aiMap.GridToWorld(v2.X, v2.Y);
			BR = m_aiMap.GridToWorld(v3.X, v2.Y);
			var percent = v - new Vector2(v2.X, v2.Y);
			weights = new Vector2[4];
			for (var i = 0; i < weights.Length; i++)
			{
				// Even indices (TL and BL) weigh the lower x by 1 - px. Indices 2 and 3 (BL and
				// BR) weigh the lower y by 1 - py. For (0.25, 0.5), TL gets (0.75, 0.5) and BR
				// gets (0.25, 0.5).
				weights[i].x = i % 2 == 0 ? 1 - percent.x : percent.x;
				weights[i].y = i >= 2  ? 1 - percent.y : percent.y;
			}
		}

		public float PathDistance(Vector3 from, Vector3 to)
		{
			// Walking distance through the cached path utility, not straight-line distance.
			float pathDistance = PathUtil.PathLength(from, to);
			return pathDistance;
		}

		public Vector3 GetJitterVector()
		{
			// A random XZ offset inside a circle of radius PlacementJitter.
			return StaticRandom.InsideUnitCircle().ToV3XZ() * Data.PlacementJitter;
		}

		public Vector3 ToGroundOrInitial(Vector3 p)
		{
			return PathUtil.ToGroundOrInitial(p);
		}

		public Vector3? ToGround(Vector3 p)
		{
			return PathUtil.ToGround(p);
		}

		/// <summary>
		/// Leaves p unchanged and returns false when there is no ground under it.
		/// </summary>
		public bool ToGround(ref Vector3 p)
		{
			var v = PathUtil.ToGround(p);
			if (v == null) return false;
			p = v.Value;
			return true;
		}



		public IGod GetOpponent(IGod god)
		{
			// Calling SetGod here means the first opponent lookup for a seat also fills that
			// seat's spawn map.
			var values = _getCachedValues(god.SeatNumber);
			values.SetGod(god, this);
			return values.Opponent;
		}

		/// <summary>
		/// Calls are compiled out unless CHECK_CACHE is defined. It throws when a cached value
		/// differs from the expected one.
		/// </summary>
		[System.Diagnostics.Conditional("CHECK_CACHE")]
		void _checkCache(IComparable actual, IComparable expected, string location="")
		{
			//if the var object changes unexpectedly, throw an error for debugging
			if(actual.CompareTo(expected) != 0)
			{
				throw new Exception("Cache Failure: " +
					location + " had:" + actual + " expected:" + expected);
			}
		}
		private static int _getKey(IGod god, EntityType type)
		{
			// Seat 1 sets the sign bit and seat 0 leaves the type value as it is. For example,
			// seat 1 with type 3 gives int.MinValue | 3.
			return god.SeatNumber<<31 | (int)type;
		}

		private static int _getKey(IGod god, Vector3 v)
		{
			// Only x and z go into the key; height is dropped.
			return _getKey(god, v.x, v.z);
		}

		private static int _getKey(Vector3 v1, Vector3 v2)
		{
			return _getKey(v1.x, v1.z, v2.x, v2.z);
		}

		private static int _getKey(float f1, float f2, float f3, float f4)
		{
			// Each value is shifted by +10 and scaled by 10 into its own 8-bit field. For example,
			// -10 gives 0 and 2.35 gives 123. A field holds coordinates from -10 up to about 15.5
			// before reaching the next field's bits.
			return (int)((f1+10)*10) | (int)((f2+10)*10)<<8
				| (int)((f3+10)*10)<<16 | (int)((f4+10)*10)<<24;
		}

		private static int _getKey(IGod god, float f1, float f2)
		{
			return _getKey(god.SeatNumber, f1, f2);
		}
		//this only handles patterns of 2^32 keys and big grids - it's super performant
		//this shouldn't be visible on any profiler in practice
		private static int _getKey(int godNumber, float f1, float f2)
		{
			// Bit 0 holds the seat, f1 takes 9 bits from bit 1, and f2 starts at bit 10. For
			// example, seat 1, x = 2.35 and z = -3 give 1 | 123 << 1 | 70 << 10 = 71927.
			return godNumber | (int)((f1+10)*10)<<1
				| (int)((f2+10)*10)<<10;
		}

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void _checkGodIndex(int godNumber)
		{
		}

		private static int _getKey(IGod god, float f1, float f2, float f3)
		{
			// Same packing as the two-coordinate form, with f3 placed from bit 19.
			return god.SeatNumber | (int)((f1+10)*10)<<1
				| (int)((f2+10)*10)<<10
				| (int)((f3+10)*10)<<19;
		}
	}
}
