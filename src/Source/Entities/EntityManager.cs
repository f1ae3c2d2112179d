/*
 * Keeps the entities of seats 0 and 1 in one list per seat, plus a NetId lookup and a list of
 * pooled entities, and answers type, range, bounds, ray and path-distance queries over those
 * lists. Entities come in through AddEntity, which parents them, tells both gods and runs the
 * registered lifecycle and new-entity callbacks. They leave through OnEntityDestroyed,
 * OnEntityReturnedToPool or the bulk removal methods. SpawnEntities starts a coroutine that places
 * a group on the nav mesh, optionally in a formation, and creates each entity over the network. It
 * then sets the group's level, rage totem and group membership before calling back. A packed array
 * of positions, types and radii is refreshed every Update and before each GetEntitiesWithinRange
 * call, and several queries return shared static buffers that the next call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.AI;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.Units;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace RALRENOR.Entities
{
    public class EntityManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake, so it holds whichever manager woke last; the static GetEntitiesWithinRange
        /// reads it to reach the packed position snapshot, so that query needs a live manager in
        /// the scene.
        /// </summary>
        public static EntityManager Instance{ get; private set; }
        /// <summary>
        /// AgentType value meaning no nav mesh agent: the queries then measure straight lines
        /// instead of path lengths.
        /// </summary>
        public const int LINE_OF_SIGHT_AGENT = -1;
        public const int SIGHT_CHECK_NO_HEIGHT = -1;

        [Header("Unit Indicator Testing")]
        public GameObject UnitIndicator;
        public bool ShowAnimInstancingIndicator = true;

        public bool ShowAlliedColors = false;
        public bool ShowEnemyColors = false;
        /// <summary>
        /// Chooses how formation spawn points are clamped in _clampToNavMesh; spawns outside a
        /// formation use SamplePosition whatever this is set to.
        /// </summary>
        public SpawnTypeEnum GroupSpawnPosType = SpawnTypeEnum.SamplePosition;
        public enum SpawnTypeEnum { SamplePosition, RayCast }
        /// <summary>
        /// Current health bar visibility, flipped by ToggleHealthbars; starts on.
        /// </summary>
        private bool m_healthBarsOn = true;
        /// <summary>
        /// True only while RemoveAllEntities runs, so other code can tell whether an entity is
        /// being destroyed inside that bulk teardown.
        /// </summary>
        public bool IsRemovingEntities { get; private set; }

        /// <summary>
        /// One list per seat, index 0 and 1. A slot stays null until AddEntity adds the seat's
        /// first entity, and RemoveAllEntities and ClientRemoveAllEntities set both back to null,
        /// which is why every query tests for null.
        /// </summary>
        private List<Entity>[] m_entitiesPerGod = new List<Entity>[2];
        /// <summary>
        /// Maps NetId to entity; AddEntity writes through the indexer, so a repeated NetId replaces
        /// the earlier entry.
        /// </summary>
        private Dictionary<int, Entity> m_entityIdLookup = new Dictionary<int, Entity>();
        /// <summary>
        /// Entities whose IsFromPool was true when added. RemoveAllEntities uses it to reach pooled
        /// entities that are no longer in a seat list.
        /// </summary>
        private List<Entity> m_pooledEntities = new List<Entity>();

        /// <summary>
        /// Towers queued by FlagTowerRemainsForDestruction and destroyed together in
        /// DestroyFlaggedTowers.
        /// </summary>
        private List<Tower> m_towerRemainsToClear = new List<Tower>();

        private bool m_usingAnimInstancing;

        private Transform m_cameraTransform;
        /// <summary>
        /// Per-god parent object, created along with the seat's first entity; entities that are not
        /// pooled are reparented under it.
        /// </summary>
        private Dictionary<God, GameObject> m_godParentGOs;

        /// <summary>
        /// Lifecycle callbacks keyed by the type they were registered for; _triggerEntityEvent
        /// invokes the ones whose callbackType matches the event.
        /// </summary>
        private Dictionary<EntityType, List<EntityCallback>> m_generalEntityCallbacks;
        /// <summary>
        /// Callbacks that AddEntity attaches to each newly added entity whose type matches the key.
        /// </summary>
        private Dictionary<EntityType, List<EntityCallback>> m_entityCallbacksToAdd;

        /// <summary>
        /// Largest distance NavMesh.SamplePosition searches around a spawn point; if no nav mesh
        /// lies within it, the point is kept as given.
        /// </summary>
        private const float SPAWN_RADIUS_TOLERANCE = 2.3f;
        
        /// <summary>
        /// Rage totems registered through AddRageTotem; searched after each spawn to enrage the new
        /// group.
        /// </summary>
        private List<RageTotem> m_rageTotemListeners;

        private const float CAN_SEE_ENTITY_OF_HEIGHT = 1.25f;
        private int m_nextId;

        public void Awake()
        {
            Instance = this;
            m_godParentGOs = new Dictionary<God, GameObject>();
            // Camera.main must exist when Awake runs; this transform later orients formations set
            // to FormationOrientation.Camera.
            m_cameraTransform = Camera.main.transform;

            m_generalEntityCallbacks = new Dictionary<EntityType, List<EntityCallback>>();
            m_entityCallbacksToAdd = new Dictionary<EntityType, List<EntityCallback>>();

            
            m_rageTotemListeners = new List<RageTotem>();
        }
        
        public void Update()
        {
            // Refreshes the packed snapshot once per frame; GetEntitiesWithinRange refreshes it
            // again before reading, so its data is never a frame old.
            _collectEntityPositions();
        }


        /// <summary>
        /// Inspector button. Flips the flag and applies it only to units already in the seat lists;
        /// entities that are not a Unit are skipped.
        /// </summary>
        [Sirenix.OdinInspector.Button]
        public void ToggleHealthbars()
        {
            m_healthBarsOn = !m_healthBarsOn;
            foreach (List<Entity> godEntities in m_entitiesPerGod)
            {
                if (godEntities == null) { continue; }
                foreach (Entity entity in godEntities)
                {
                    if (entity as Unit != null)
                    {
                        if (m_healthBarsOn)
                            ((Unit) entity).Renderer.ShowHealthBar();
                        else
                            ((Unit) entity).Renderer.HideHealthBar();
                    }
                }
            }
        }
        
        /// <summary>
        /// Allocates a new list on every call and fills it by asking GameManager for the god in
        /// seat 0 and in seat 1, then appending that god's non-destroyed entities of the requested
        /// type.
        /// </summary>
        public List<Entity> GetEntities_Slow(EntityType ofType = EntityType.Any)
        {
            List<Entity> ret = new List<Entity>();
            
            for (int i = 0; i < m_entitiesPerGod.Length; ++i)
            {
                // If GetGodInSeat returns null, GetEntitiesOfGod throws ArgumentNullException.
                God god = GameManager.Instance.GetGodInSeat(i);
                ret.AddRange(GetEntitiesOfGod(god, ofType));
            }

            return ret;
        }

        /// <summary>
        /// Returns the manager's own seat list, not a copy, destroyed entities included, so a
        /// caller that modifies it changes the manager's state. Seats outside 0..1 and empty seats
        /// get the shared static empty list, which must not be modified either.
        /// </summary>
        public List<Entity> GetAllEntitiesOfGod([NotNull] God god)
        {
            if (god == null) { throw new ArgumentNullException("god"); }

            int seatNum = god.SeatNumber;
            if (seatNum < 0 || seatNum > 1 || m_entitiesPerGod[seatNum] == null) { return s_zeroEntityList; }
            return m_entitiesPerGod[seatNum];
        }
        
        #region Entity Queries
        
        /// <summary>
        /// Allocating wrapper over the overload below.
        /// </summary>
        public List<Entity> GetEntitiesOfGod([NotNull] God god, EntityType ofType = EntityType.Any, Func<Entity, bool> filter = null)
        {
            List<Entity> ret = new List<Entity>();
            GetEntitiesOfGod(ret, god, ofType, filter);
            return ret;
        }

        /// <summary>
        /// Appends matches to result without clearing it, so one list can gather the entities of
        /// several gods. Destroyed entities are skipped, and a seat outside 0..1 or an empty seat
        /// adds nothing.
        /// </summary>
        public void GetEntitiesOfGod(List<Entity> result, [NotNull] God god, EntityType ofType = EntityType.Any,
            Func<Entity, bool> filter = null)
        {
            if (god == null) { throw new ArgumentNullException("god"); }
            

            int seatNum = god.SeatNumber;
            if (seatNum < 0 || seatNum > 1) { return; }
            List<Entity> entities = m_entitiesPerGod[seatNum];
            if (entities == null) { return; }

            for (int i = 0; i < entities.Count; i++)
            {
                Entity entity = entities[i];

                if (entity.IsDestroyed()) { continue; }
                // Type rule shared by the queries: if ofType has any bits inside TypeMask, only
                // those masked bits are tested with IsType; otherwise the whole value goes to IsA.
                int specificType = (int)ofType & (int)EntityType.TypeMask;
                if (specificType != 0)
                {
                    if (entity.IsType((EntityType)specificType))
                    {
                        if (filter == null || filter(entity)) { result.Add(entity); }
                    }
                }
                else if (specificType == 0)
                {
                    if (entity.IsA(ofType))
                    {
                        if (filter == null || filter(entity)) { result.Add(entity); }
                    }
                }
            }
        }

        /// <summary>
        /// Unity's bool conversion on god is also false for a destroyed god, so that case returns
        /// an empty list as well. The matching itself is done by the static overload.
        /// </summary>
        public List<Entity> GetEntitiesOfGodWithinRange(God god, Vector3 pos, float range,
            EntityType ofType = EntityType.Any, float minRange = 0.0f, Func<Entity, bool> filter = null, bool useVertical = false)
        {
            if (god)
            {
                if (god.SeatNumber == 0 || god.SeatNumber == 1)
                {
                    List<Entity> entitiesForGod = m_entitiesPerGod[god.SeatNumber];
                    if (entitiesForGod != null)
                    {
                        return GetEntitiesOfGodWithinRange(entitiesForGod, pos, range, ofType, minRange, filter, useVertical);
                    }
                }
            }

            return new List<Entity>();
        }

        /// <summary>
        /// Works on any IPositionable list. With useVertical the distance is 3D; otherwise only XZ
        /// counts, so a target straight above pos is in range whatever its height. Matches are
        /// appended to ret when one is passed, so a caller can reuse one list across calls.
        /// </summary>
        public static List<T> GetEntitiesOfGodWithinRange<T>(List<T> entities, Vector3 pos, float range, EntityType ofType = EntityType.Any, 
            float minRange = 0.0f, Func<T,bool> filter = null, bool useVertical = false, List<T> ret = null) 
                    where T:IPositionable
        {
            if (ret == null)
                ret = new List<T>();
            for (int i = 0; i < entities.Count; i++)
            {
                T entity = entities[i];
                int specificType = (int)ofType & (int)EntityType.TypeMask;

                if (specificType != 0 && entity.IsType((EntityType) specificType) ||
                    specificType == 0 && entity.IsA(ofType))
                {
                    if (!entity.IsDestroyed())
                    {
                        if (useVertical)
                        {
                            if (MathUtil.WithinDistance(entity.Position, pos, range))
                            {
                                if (filter == null || filter(entity))
                                    ret.Add(entity);
                            }
                        }
                        else
                        {
                            if (MathUtil.WithinDistanceXZ(entity.Position, pos, range))
                            {
                                if (filter == null || filter(entity)) { ret.Add(entity); }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the complement of a ring query on the XZ plane: entities farther than range or
        /// nearer than minRange. With range 10 and minRange 2, an entity 1 away (1 &lt; 4 squared)
        /// and one 12 away (144 &gt; 100) are returned, while one 5 away is not.
        /// </summary>
        public List<Entity> GetEntitiesOfGodOutsideRange(God god, Vector3 pos, float range,
            EntityType ofType = EntityType.Any, float minRange = 0.0f, Func<Entity, bool> filter = null)
        {
            List<Entity> ret = new List<Entity>();
            if (god)
            {
                if (god.SeatNumber == 0 || god.SeatNumber == 1)
                {
                    // Comparing squared distances avoids a square root per entity.
                    float rangeSq = range * range;
                    float minRangeSq = minRange * minRange;
                    var posV2 = new Vector2(pos.x, pos.z);
                    List<Entity> entitiesForGod = m_entitiesPerGod[god.SeatNumber];
                    if (entitiesForGod != null)
                    {
                        for (int i = 0; i < entitiesForGod.Count; i++)
                        {
                            Entity entity = entitiesForGod[i];
                            int specificType = (int) ofType & (int) EntityType.TypeMask;

                            if (specificType != 0 && entity.IsType((EntityType) specificType) ||
                                specificType == 0 && entity.IsA(ofType))
                            {
                                var entityPosV2 = new Vector2(entity.GetPos().x, entity.GetPos().z);
                                if (!entity.IsDestroyed())
                                {
                                    float distanceSq = (posV2 - entityPosV2).sqrMagnitude;
                                    if (distanceSq > rangeSq || distanceSq < minRangeSq)
                                    {
                                        if (filter == null || filter(entity)) { ret.Add(entity); }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls func on every matching entity of both seats. Unlike the list queries, this does
        /// not skip destroyed entities.
        /// </summary>
        public void MapEntities(Action<Entity> func, EntityType ofType = EntityType.Any,
            Func<Entity, bool> filter = null)
        {
            foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
            {
                if (entitiesForGod != null)
                {
                    for (int i = 0; i < entitiesForGod.Count; i++)
                    {
                        Entity entity = entitiesForGod[i];
                        int specificType = (int)ofType & (int)EntityType.TypeMask;

                        if (specificType != 0 && entity.IsType((EntityType)specificType) || specificType == 0 && entity.IsA(ofType))
                        {
                            if (filter == null || filter(entity)) { func(entity); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MapEntities for a single seat; a null god or a seat outside 0..1 does nothing.
        /// </summary>
        public void MapEntitiesOfGod(God god, Action<Entity> func, EntityType ofType = EntityType.Any,
            Func<Entity, bool> filter = null)
        {
            if (god == null || god.SeatNumber < 0 || god.SeatNumber > 1){ return; }
            if (m_entitiesPerGod[god.SeatNumber] == null) { return; }

            for (int i = 0; i < m_entitiesPerGod[god.SeatNumber].Count; i++)
            {
                if (m_entitiesPerGod[god.SeatNumber] != null)
                {
                    Entity entity = m_entitiesPerGod[god.SeatNumber][i];
                    int specificType = (int) ofType & (int) EntityType.TypeMask;

                    if (specificType != 0 && entity.IsType((EntityType) specificType) || specificType == 0 && entity.IsA(ofType))
                    {
                        if (filter == null || filter(entity)) { func(entity); }
                    }
                }
            }
        }

        /// <summary>
        /// With useCircleOverlap the entity's radius widens the test, so an entity whose circle
        /// touches the query circle counts even when its centre lies outside range. Otherwise the
        /// centre distance must lie between 0 and range, in XZ unless useVertical is set.
        /// </summary>
        public void MapEntitiesOfGodWithinRange(God god, Vector3 pos, float range, Action<Entity> func, EntityType ofType = EntityType.Any, Func<Entity, bool> filter = null, bool useCircleOverlap = false, bool useVertical = false)
        {
            if (god)
            {
                if (god.SeatNumber == 0 || god.SeatNumber == 1)
                {
                    if (m_entitiesPerGod[god.SeatNumber] == null) { return; }

                    for (int i = 0; i < m_entitiesPerGod[god.SeatNumber].Count; i++)
                    {
                        if (m_entitiesPerGod[god.SeatNumber] != null)
                        {
                            Entity entity = m_entitiesPerGod[god.SeatNumber][i];
                            int specificType = (int) ofType & (int) EntityType.TypeMask;

                            if (specificType != 0 && entity.IsType((EntityType) specificType) ||
                                specificType == 0 && entity.IsA(ofType))
                            {
                                Vector3 entityPos = entity.GetPos();

                                if (useCircleOverlap)
                                {
                                    float entityRadius = entity.GetRadius();
                                    if (MathUtil.OverlappingCircleCheck(pos, range, entityPos, entityRadius))
                                    {
                                        if (filter == null || filter(entity)) { func(entity); }
                                    }
                                }
                                else if( !useVertical && MathUtil.WithinRangeXZ(pos, entityPos, 0, range) || useVertical && MathUtil.WithinRange(pos, entityPos, 0, range))
                                {
                                    if (filter == null || filter(entity)) { func(entity); }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the entity's bounds against the box with Bounds.Intersects, so partial overlap is
        /// enough.
        /// </summary>
        public void MapEntitiesOfGodWithinBounds(God god, Bounds bounds, Action<Entity> func, EntityType ofType = EntityType.Any,
            Func<Entity, bool> filter = null)
        {
            if (god == null || god.SeatNumber < 0 || god.SeatNumber > 1) { return; }
            if (m_entitiesPerGod[god.SeatNumber] == null) { return; }

            for (int i = 0; i < m_entitiesPerGod[god.SeatNumber].Count; i++)
            {
                if (m_entitiesPerGod[god.SeatNumber] != null)
                {
                    Entity entity = m_entitiesPerGod[god.SeatNumber][i];
                    int specificType = (int) ofType & (int) EntityType.TypeMask;

                    if (specificType != 0 && entity.IsType((EntityType) specificType) ||
                        specificType == 0 && entity.IsA(ofType))
                    {
                        if (bounds.Intersects(entity.GetBounds()))
                        {
                            if (filter == null || filter(entity)) { func(entity); }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Options for the within-range queries. A parameterless new WithinRangeParams() zero-fills
        /// every field instead of using the constructor defaults, so AgentType becomes 0, a
        /// path-length agent, rather than LINE_OF_SIGHT_AGENT; only the constructor applies
        /// LINE_OF_SIGHT_AGENT.
        /// </summary>
        public struct WithinRangeParams
        {
            /// <summary>
            /// When set, a candidate must also pass EntityUtil.CanSeeEntity from the query
            /// position.
            /// </summary>
            public bool RequiresLineOfSight;
            public float MinRange;
            /// <summary>
            /// LINE_OF_SIGHT_AGENT selects straight-line distance; any other value is a nav mesh
            /// agent type id, and distance becomes a path length.
            /// </summary>
            public int AgentType;
            public Func<Entity, bool> Filter;
            /// <summary>
            /// SphereCast and SphereRad are passed unchanged into EntityUtil.SightCheckParams.
            /// </summary>
            public bool SphereCast;
            public float SphereRad;
            /// <summary>
            /// When set, GetClosestEntityWithinRange takes path lengths from this pathfinder
            /// instead of the static pathfinder or NavMesh.
            /// </summary>
            public IAIPathFinder Pathfinder;
            /// <summary>
            /// When set, the sight check uses the mid height this projectile computes for its arc
            /// to the target.
            /// </summary>
            public Projectile ProjectileToFire;
            public bool AlsoCheckTowerBase;
            public bool UseXz;
            /// <summary>
            /// When set, each candidate's Radius is added to range before comparing, so a large
            /// entity counts as soon as its edge is in reach.
            /// </summary>
            public bool AccountForRadius;

            public WithinRangeParams(bool requiresLineOfSight = false, float minRange = 0.0f, 
                int agentType = LINE_OF_SIGHT_AGENT, Func<Entity, bool> filter = null, float sightCheckMidHeight = SIGHT_CHECK_NO_HEIGHT,
                bool sphereCast = false, float sphereRadius = 0.0f, IAIPathFinder pathfinder = null, Projectile projectileToFire = null,
                bool alsoCheckTowerBase = false, bool useXz = false, bool accountForRadius = false)
            {
                RequiresLineOfSight = requiresLineOfSight;
                MinRange = minRange;
                AgentType = agentType;
                Filter = filter;
                SphereCast = sphereCast;
                SphereRad = sphereRadius;
                Pathfinder = pathfinder;
                ProjectileToFire = projectileToFire;
                AlsoCheckTowerBase = alsoCheckTowerBase;
                UseXz = useXz;
                AccountForRadius = accountForRadius;
            }
        }

        /// <summary>
        /// Returns the first match in seat-list order, not the closest. The distance is a 3D
        /// straight line and must lie between MinRange and range inclusive. Of rangeParams, only
        /// Filter, MinRange and AccountForRadius are consulted.
        /// </summary>
        public Entity GetAnyEntityOfGodWithinRange(God god, Vector3 pos, float range, WithinRangeParams rangeParams, EntityType ofType = EntityType.Any)
        {
            if (god == null || god.SeatNumber < 0 || god.SeatNumber > 1)
            {
                return null;
            }

            float rangeSq = range * range;
            float minRangeSq = rangeParams.MinRange * rangeParams.MinRange;

            List<Entity> entitiesForGod = m_entitiesPerGod[god.SeatNumber];
            if (entitiesForGod == null)
            {
                return null;
            }

            for (int i = 0; i < entitiesForGod.Count; i++)
            {
                Entity entity = entitiesForGod[i];
                if (rangeParams.AccountForRadius)
                {
                    // Recomputed for each entity: with range 5 and radius 1.5 the limit becomes
                    // 6.5 squared, 42.25.
                    rangeSq = (range + entity.Radius) * (range + entity.Radius);
                }
                if (entity.IsDestroyed())
                {
                    continue;
                }

                int specificType = ((int)ofType & (int)EntityType.TypeMask);
                // ofType with its TypeMask bits cleared; when specificType is 0 this equals
                // ofType.
                EntityType notSpecific = ((ofType & ~((EntityType) specificType)));
                
                if (specificType != 0 && entity.IsType((EntityType)specificType) ||
                    specificType == 0 && entity.IsA(notSpecific))
                {
                    float distanceSq = (entity.GetPos() - pos).sqrMagnitude;
                    if (distanceSq >= minRangeSq && distanceSq <= rangeSq)
                    {
                        if (rangeParams.Filter == null || rangeParams.Filter(entity))
                        {
                            return entity;
                        }
                    }
                }
            }

            return null;
        }

        private static Entity[] s_zeroEntityArray = new Entity[0];
        /// <summary>
        /// Shared empty list returned by GetAllEntitiesOfGod for seats that have no entities.
        /// </summary>
        private static List<Entity> s_zeroEntityList = new List<Entity>();
        /// <summary>
        /// Shared result buffer of GetEntitiesWithinRange, with room for 512 entities. Each call
        /// overwrites it, so callers read only the first numFound slots and copy what they need
        /// before the next query.
        /// </summary>
        private static Entity[] s_reusableQueryResult = new Entity[512];
        private static int s_reusableArrayIdx = 0;
        /// <summary>
        /// Shared result of GetEntitiesWithinRangeSorted, ordered by EntityDistanceComparator over
        /// (distance, entity) keys and refilled by every call. SortedList.Add throws if the
        /// comparator reports two keys as equal.
        /// </summary>
        private static SortedList<KeyValuePair<float, Entity>, Entity> s_reusableSortedResult = 
            new SortedList<KeyValuePair<float, Entity>, Entity>( 256, new EntityDistanceComparator() );

        /// <summary>
        /// A null god, a seat outside 0..1 or an empty seat returns null.
        /// </summary>
        public Entity GetClosestEntityWithinRange(God god, Vector3 pos, float range, 
            EntityType ofType, WithinRangeParams withinRangeParams)
        {
            if (god == null || god.SeatNumber < 0 || god.SeatNumber > 1 || m_entitiesPerGod[god.SeatNumber] == null)
            {
                return null;
            }

            return GetClosestEntityWithinRange(m_entitiesPerGod[god.SeatNumber], pos, range, ofType, withinRangeParams);
        }

        public SortedList<KeyValuePair<float, Entity>, Entity> GetEntitiesWithinRangeSorted(God god, Vector3 pos, float range, 
            EntityType ofType, WithinRangeParams withinRangeParams)
        {
            // Clearing first means an invalid god gets the list empty instead of holding the
            // previous call's results.
            s_reusableSortedResult.Clear();

            if ( god == null || god.SeatNumber < 0 || god.SeatNumber > 1 || m_entitiesPerGod[god.SeatNumber] == null ) { return s_reusableSortedResult; }

            return GetEntitiesWithinRangeSorted(m_entitiesPerGod[god.SeatNumber], pos, range, ofType, 
                withinRangeParams);
        }

        /// <summary>
        /// The buffer's count and slot 0 are reset before any early return, so an empty result
        /// reads null at index 0 with numFound 0. The god == null test runs before SeatNumber is
        /// read.
        /// </summary>
        public Entity[] GetEntitiesWithinRange( out int numFound, God god, Vector3 pos, float range, 
            EntityType ofType, WithinRangeParams withinRangeParams)
        {
            s_reusableArrayIdx = 0;
            s_reusableQueryResult[0] = null;

            int godSeat = ( god == null ) ? -1 : god.SeatNumber;
            if( god == null || godSeat < 0 || godSeat > 1 || m_entitiesPerGod[godSeat] == null )
            {
                numFound = 0; 
                return s_reusableQueryResult;
            }

            return GetEntitiesWithinRange( out numFound, m_entitiesPerGod[godSeat], pos, range, ofType, withinRangeParams );
        }

        /// <summary>
        /// Finds the entity with the smallest distance. With an agent type the distance is a path
        /// length. When line of sight is required, it is a straight line to the target point raised
        /// by GetVerticalTargetOffset. In every other case it runs centre to centre. Cheap checks
        /// (type bits, squared straight range, destroyed) run before any pathfinding or sight
        /// check; null comes back when nothing qualifies.
        /// </summary>
        public static Entity GetClosestEntityWithinRange(List<Entity> entities, Vector3 pos, float range, EntityType ofType, WithinRangeParams withinRangeParams)
        {
            float shortestDist = float.PositiveInfinity;
            Entity closestTarget = null;

            StaticPathFinder pathFinder = StaticNavMesh.Instance.GetPathFinder();

            int specificType = (int) ofType & (int) EntityType.TypeMask;
            var notSpecificType = ( ofType & ~((EntityType) specificType) );
            float rangeSq = range * range;

            int entitiesLen = entities.Count;

            float x = pos.x;
            float y = pos.y;
            float z = pos.z;

            for (int i = 0; i < entitiesLen; ++i)
            {
                Entity entity = entities[i];

                // Quick reject on raw type bits: when no masked type is requested, an entity that
                // shares no bits with ofType is skipped before any distance math.
                if( (entity.m_entityType & notSpecificType) == 0 && specificType == 0 ) { continue; }
                
                if( withinRangeParams.AccountForRadius )
                {
                    float allowExtraRange = range + entity.Radius;
                    rangeSq = allowExtraRange * allowExtraRange;
                }

                Vector3 entPos = entity.Position;

                float xDiff = x - entPos.x;
                float yDiff = y - entPos.y;
                float zDiff = z - entPos.z;

                float distanceSq = 0.0f;
                // UseXz affects only this range gate; the distance that ranks candidates below is
                // still 3D or path based.
                if (withinRangeParams.UseXz)
                {
                    distanceSq = xDiff * xDiff + zDiff * zDiff;
                }
                else
                {
                    distanceSq = xDiff * xDiff + yDiff * yDiff + zDiff * zDiff;
                }

                if( distanceSq > rangeSq ) { continue; }
                if (entity.IsDestroyed()) { continue; }

                // The entity's masked type bits must equal specificType exactly.
                if( specificType != 0 && !(((int)entity.m_entityType & (int) EntityType.TypeMask) == specificType )) { continue; }
                
                // MinRange is compared against the same squared gate distance, XZ or 3D, that the
                // range test used.
                float minRangeSq = withinRangeParams.MinRange * withinRangeParams.MinRange;
                if( distanceSq < minRangeSq ) { continue; }

                float entDist;
                if (withinRangeParams.AgentType != LINE_OF_SIGHT_AGENT )
                {
                    // Coarse pruning with the static pathfinder: its rough PathLength may be off
                    // by up to MaxDistError, so if even the most favourable value cannot beat the
                    // current best, the entity is skipped. With a best of 10, a rough 13 and a
                    // MaxDistError of 2, 13 - 2 = 11 is not below 10, so no refined path is
                    // computed.
                    if (withinRangeParams.AgentType == PathUtil.FilterSmallWalkable.agentTypeID && withinRangeParams.Pathfinder == null)
                    {
                        float distantSample = pathFinder.PathLength(pos, entity.Position);

                        // The static pathfinder found no route, so a NavMesh path is tried
                        // instead; if that fails too the result is positive infinity, and the
                        // entity can never become the closest.
                        if (distantSample == StaticPathFinder.InfiniteDist)
                        {
                            entDist = _pathLength(pos, entity.Position, withinRangeParams.AgentType, null);
                        }
                        else if (distantSample - pathFinder.MaxDistError >= shortestDist)
                        {
                            continue;
                        }
                        else
                        {
                            entDist = pathFinder.PathLengthRefined(pos, entity.Position);
                        }
                    }
                    else
                    {
                        // Any other agent type, or a supplied Pathfinder, goes straight to
                        // _pathLength.
                        entDist = _pathLength(pos, entity.Position, withinRangeParams.AgentType, withinRangeParams.Pathfinder);
                    }
                }
                else if (withinRangeParams.RequiresLineOfSight)
                {
                    Vector3 entityPos = entity.Position;
                    // Raising the target point matches the height the sight check aims at.
                    entityPos.y += entity.GetVerticalTargetOffset();
                    entDist = (entityPos - pos).magnitude;
                }
                else
                {
                    entDist = (entity.Position - pos).magnitude;
                }
                
                // The filter runs after the distance work and before the sight check.
                if( withinRangeParams.Filter != null && !withinRangeParams.Filter.Invoke(entity) ) { continue; }
                
                if (withinRangeParams.RequiresLineOfSight)
                {
                    // Without a projectile, the sight check gets a height of 0.
                    float adjustedHeight = 0.0f;
                    if (withinRangeParams.ProjectileToFire)
                    {
                        adjustedHeight = _getMidpointHeight(pos, entity, entDist, withinRangeParams.ProjectileToFire);
                    }
                    EntityUtil.SightCheckParams sightParams = new EntityUtil.SightCheckParams(adjustedHeight, 1 << 29, withinRangeParams.SphereCast, withinRangeParams.SphereRad, 2, withinRangeParams.AlsoCheckTowerBase);
                    if (EntityUtil.CanSeeEntity(pos, entity, sightParams) == false) { continue; }
                }

                // Strict less-than keeps the earlier entity when two are equally close.
                if( entDist < shortestDist )
                {
                    shortestDist = entDist;
                    closestTarget = entity;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Returns the walking length between two points, or positive infinity when no usable path
        /// exists. A supplied pathfinder counts any non-empty corner list as valid; otherwise
        /// NavMesh.CalculatePath runs with the given agent type and area mask.
        /// </summary>
        private static float _pathLength(Vector3 from, Vector3 to, int agentType, IAIPathFinder pathFinder)
        {
            float pathLength;
            bool pathValid;
            Vector3[] path;
            
            if (pathFinder != null)
            {
                path = pathFinder.PathToPos(from, to);
                pathValid = path.Length > 0;
            }
            else
            {
                NavMeshPath pathResult = new NavMeshPath();
                NavMeshQueryFilter filter = new NavMeshQueryFilter();
                filter.agentTypeID = agentType;
                filter.areaMask = 9;

                NavMesh.CalculatePath(from, to, filter, pathResult);
                path = pathResult.corners;
                pathValid = (pathResult.status == NavMeshPathStatus.PathComplete);
                // A partial NavMesh path is still accepted when its last corner lies within about
                // 0.32 units of the target (squared distance under 0.1).
                if (pathResult.status != NavMeshPathStatus.PathComplete && path.Length > 0)
                {
                    float distSq = MathUtil.DistanceSq(path[path.Length - 1], to);
                    pathValid = path.Length > 0 && distSq < 0.1f;
                }
            }

            if (pathValid)
            {
                pathLength = PathUtil.PathLength(path);
            }
            else
            {
                // Infinity makes every later comparison reject the entity: it is never closer than
                // a finite best and always exceeds a range.
                pathLength = float.PositiveInfinity;
            }

            return pathLength;
        }

        /// <summary>
        /// Fills and returns the shared sorted list with every matching entity, keyed by its
        /// measured distance. The first gate is a 3D straight-line squared distance against range,
        /// plus radius if asked. The measured distance must then also lie between MinRange and that
        /// range. That distance is a path length for agent types and a line to the raised target
        /// point otherwise, so a target near in a straight line but far by path is dropped.
        /// </summary>
        public static SortedList<KeyValuePair<float, Entity>, Entity> GetEntitiesWithinRangeSorted(List<Entity> entities, Vector3 pos, float range, 
            EntityType ofType, WithinRangeParams withinRangeParams)
        {
            float shortestDist = float.PositiveInfinity;

            StaticPathFinder pathFinder = StaticNavMesh.Instance.GetPathFinder();

            int specificType = ((int)ofType & (int)EntityType.TypeMask);
            EntityType notSpecificType = ((ofType & ~((EntityType) specificType)));
            
            s_reusableSortedResult.Clear();
            
            EntityManager inst = Instance;
            int entitiesLen = entities.Count;
            float rangeMod = range;
            float rangeSq = rangeMod * rangeMod;

            for (int i = 0; i < entitiesLen; ++i)
            {
                Entity entity = entities[i];

                // Quick type reject, the same as in GetClosestEntityWithinRange but using IsA on
                // the unmasked bits.
                if (entity.IsA(notSpecificType) == false && specificType == 0) { continue; }
                
                if( withinRangeParams.AccountForRadius )
                {
                    rangeMod = range + entity.Radius;
                    rangeSq = rangeMod * rangeMod;
                }
                
                Vector3 entityPos = entity.Position;

                Vector3 diff = pos - entityPos;

                float distanceSq = diff.x*diff.x + diff.y*diff.y + diff.z*diff.z;

                if( distanceSq > rangeSq ) { continue; }
                if (entity.IsDestroyed() ) { continue; }

                if( specificType != 0 && entity.IsType( ((EntityType)specificType) ) ==false ){ continue; }

                float distance;
                if (withinRangeParams.AgentType != LINE_OF_SIGHT_AGENT  )
                {
                    if (withinRangeParams.AgentType == PathUtil.FilterSmallWalkable.agentTypeID && withinRangeParams.Pathfinder == null)
                    {
                        float distantSample = pathFinder.PathLength(pos, entity.Position);
                        if (distantSample == StaticPathFinder.InfiniteDist)
                        {
                            distance = _pathLength(pos, entity.Position, withinRangeParams.AgentType, null);
                        }
                        else if (distantSample - pathFinder.MaxDistError >= shortestDist)
                        {
                            continue;
                        }
                        else
                        {
                            distance = pathFinder.PathLengthRefined(pos, entity.Position);
                        }
                    }
                    else
                    {
                        distance = _pathLength(pos, entity.Position, withinRangeParams.AgentType, null);
                    }
                }
                else
                {
                    Vector3 entPos = entity.Position;
                    entPos.y += entity.GetVerticalTargetOffset();
                    distance = (entPos - pos).magnitude;
                }

                // An infinite path length always fails this test, so unreachable targets never
                // enter the result.
                if (distance > rangeMod || distance < withinRangeParams.MinRange)
                {
                    continue;
                }

                if (withinRangeParams.Filter == null || withinRangeParams.Filter(entity))
                {
                    if (withinRangeParams.RequiresLineOfSight == true)
                    {
                        // Without a projectile, this query passes a sight height of 1, while the
                        // other two queries pass 0.
                        float adjustedHeight = 1.0f;
                        if (withinRangeParams.ProjectileToFire)
                        {
                            adjustedHeight = _getMidpointHeight(pos, entity, distance, withinRangeParams.ProjectileToFire);
                        }
                        EntityUtil.SightCheckParams sightParams = new EntityUtil.SightCheckParams(adjustedHeight, 1 << 29, withinRangeParams.SphereCast,
                            withinRangeParams.SphereRad, 2, false);
                        if (EntityUtil.CanSeeEntity(pos, entity, sightParams) == false)
                        {
                            continue;
                        }
                    }
                    // Stores the straight-line squared distance on the entity, not the measured
                    // distance used as the key.
                    entity.Opt_SquareDistance = distanceSq;
                    KeyValuePair<float, Entity> key = new KeyValuePair<float, Entity>( distance, entity );
                    s_reusableSortedResult.Add(key, entity);
                }
            }

            return s_reusableSortedResult;
        }

        /// <summary>
        /// Selects entities the same way as GetEntitiesWithinRangeSorted but leaves them unsorted,
        /// writing them into the shared array and reporting the count through numFound. The cheap
        /// checks read positions, types and radii from the packed snapshot, so entities must be
        /// exactly one of the manager's seat lists in its current order.
        /// </summary>
        public static Entity[] GetEntitiesWithinRange( out int numFound, List<Entity> entities, 
            Vector3 pos, float range, EntityType ofType, WithinRangeParams withinRangeParams)
        {
            float shortestDist = float.PositiveInfinity;

            StaticPathFinder pathFinder = RALRENOR.Pathfinding.StaticNavMesh.Instance.GetPathFinder();

            int specificType = ((int)ofType & (int)EntityType.TypeMask);
            EntityType notSpecificType = ((ofType & ~((EntityType) specificType)));
            
            EntityManager inst = Instance;
            s_reusableArrayIdx = 0;
            s_reusableQueryResult[0] = null;

            int entitiesLen = entities.Count;
            float rangeMod = range;
            float rangeSq = rangeMod * rangeMod;

            float posX = pos.x;
            float posY = pos.y;
            float posZ = pos.z;

            // Refreshes the snapshot so it matches the lists as they are at this moment, not as
            // they were at the start of the frame.
            inst._collectEntityPositions();
            int entityPositionIndex = 0;
            if( entitiesLen > 0 )
            {
                // The first entity's seat chooses where this list starts in the snapshot: with 30
                // entities in seat 0, seat 1's list starts at index 30.
                entityPositionIndex = inst.m_entityPositionsIndexPerGod[entities[0].OwnerGod.SeatNumber];
            }

            for (int i = 0; i < entitiesLen; ++i)
            {
                if( (inst.m_entityPositionAndTypes[entityPositionIndex + i].EntityType & notSpecificType) == 0 && specificType == 0 ) { continue; }

                Vector3 entityPos = inst.m_entityPositionAndTypes[entityPositionIndex + i].Position;

                if( withinRangeParams.AccountForRadius )
                {
                    rangeMod = range + inst.m_entityPositionAndTypes[entityPositionIndex + i].Radius;
                    rangeSq = rangeMod * rangeMod;
                }
                
                float xDiff = posX - entityPos.x;
                float yDiff = posY - entityPos.y;
                float zDiff = posZ - entityPos.z;

                float distanceSq = xDiff*xDiff + yDiff*yDiff + zDiff*zDiff;

                if( distanceSq > rangeSq ) { continue; }

                // The entity itself is only read after the snapshot has passed the type and range
                // gates.
                Entity entity = entities[i];
                if (entity.IsDestroyed() ) { continue; }

                if( specificType != 0 && entity.IsType( ((EntityType)specificType) ) ==false ){ continue; }

                float distance;
                if (withinRangeParams.AgentType != LINE_OF_SIGHT_AGENT  )
                {
                    if (withinRangeParams.AgentType == PathUtil.FilterSmallWalkable.agentTypeID && withinRangeParams.Pathfinder == null)
                    {
                        float distantSample = pathFinder.PathLength(pos, entity.Position);
                        if (distantSample == StaticPathFinder.InfiniteDist)
                        {
                            distance = _pathLength(pos, entity.Position, withinRangeParams.AgentType, null);
                        }
                        else if (distantSample - pathFinder.MaxDistError >= shortestDist)
                        {
                            continue;
                        }
                        else
                        {
                            distance = pathFinder.PathLengthRefined(pos, entity.Position);
                        }
                    }
                    else
                    {
                        distance = _pathLength(pos, entity.Position, withinRangeParams.AgentType, null);
                    }
                }
                else
                {
                    // entityPos is a local copy of the snapshot value, so raising it leaves the
                    // stored snapshot unchanged.
                    entityPos.y += entity.GetVerticalTargetOffset();
                    distance = (entityPos - pos).magnitude;
                }

                if (distance > rangeMod || distance < withinRangeParams.MinRange)
                {
                    continue;
                }

                if (withinRangeParams.Filter == null || withinRangeParams.Filter(entity))
                {
                    if (withinRangeParams.RequiresLineOfSight == true)
                    {
                        float adjustedHeight = 0.0f;
                        if (withinRangeParams.ProjectileToFire)
                        {
                            adjustedHeight = _getMidpointHeight(pos, entity, distance, withinRangeParams.ProjectileToFire);
                        }
                        EntityUtil.SightCheckParams sightParams = new EntityUtil.SightCheckParams(adjustedHeight, 1 << 29, withinRangeParams.SphereCast, withinRangeParams.SphereRad, 2, false);
                        if (EntityUtil.CanSeeEntity(pos, entity, sightParams) == false)
                        {
                            continue;
                        }
                    }
                    entity.Opt_SquareDistance = distanceSq;
                    // The buffer holds 512 entities; a 513th match throws
                    // IndexOutOfRangeException.
                    s_reusableQueryResult[s_reusableArrayIdx++] = entity;
                }
            }
            
            numFound = s_reusableArrayIdx;

            return s_reusableQueryResult;
        }

        #endregion

        /// <summary>
        /// Returns null for an unknown id, because TryGetValue leaves the out value at its default.
        /// </summary>
        public Entity GetEntityWithId( int id ) 
        {
            Entity ret;
            m_entityIdLookup.TryGetValue( id, out ret );
            return ret;
        }
        
        //NOTE: This function is extremely slow! DO NOT use it in performance critical locations!!
        public Entity GetClosestEntityIntersectingRay(Ray ray, EntityType ofType = EntityType.Any, Func<Entity, bool> filter = null)
        {
            // Tests every entity of both seats with RayIntersects and keeps the nearest hit along
            // the ray that passes the filter. Destroyed entities are not excluded, and the filter
            // runs only on hits nearer than the current best.
            float shortestDist = float.PositiveInfinity;
            Entity closestTarget = null;

            for (int j = 0; j < m_entitiesPerGod.Length; j++)
            {
                List<Entity> entitiesForGod = m_entitiesPerGod[j];
                if (entitiesForGod != null)
                {
                    for (int i = 0; i < entitiesForGod.Count; i++)
                    {
                        Entity entity = entitiesForGod[i];
                        float distance;

                        int specificType = (int) ofType & (int) EntityType.TypeMask;
                        if (specificType != 0 && entity.IsType((EntityType) specificType) ||
                            specificType == 0 && entity.IsA(ofType))
                        {
                            if (entity.RayIntersects(ray, out distance) && distance < shortestDist)
                            {
                                if (filter == null || filter(entity))
                                {
                                    closestTarget = entity;
                                    shortestDist = distance;
                                }
                            }
                        }
                    }
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Registers a new entity. OwnerGod must be set, and its SeatNumber must be 0 or 1 because
        /// the seat array has two slots. Steps run in this order: seat list and parent object, id
        /// lookup, parenting or pooled tracking, OnAddEntity for both gods, SPAWN lifecycle
        /// callbacks, then the per-type callbacks meant for new entities.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (entity.OwnerGod == null) { throw new Exception("Trying to add an entity to EntityManager, with no OwnerGod."); }
            
            if (m_entitiesPerGod[entity.OwnerGod.SeatNumber] == null)
            {
                m_entitiesPerGod[entity.OwnerGod.SeatNumber] = new List<Entity>();
                // Parent objects sit under this manager and are destroyed in RemoveAllEntities.
                m_godParentGOs[entity.OwnerGod] = new GameObject("EntityManager_God_" + entity.OwnerGod.name);
                m_godParentGOs[entity.OwnerGod].transform.parent = transform;
            }
            
            m_entityIdLookup[entity.NetId] = entity;
            m_entitiesPerGod[entity.OwnerGod.SeatNumber].Add(entity);

            // Pooled entities keep their current parent and are tracked in m_pooledEntities
            // instead.
            if (entity.IsFromPool() == false)
            {
                entity.transform.SetParent(m_godParentGOs[entity.OwnerGod].transform);
            }
            else
            {
                m_pooledEntities.Add(entity);
            }

            entity.OwnerGod.OnAddEntity(entity);
            // GetOpponent is called unconditionally, so the owner must have an opponent at this
            // point.
            entity.OwnerGod.GetOpponent().OnAddEntity(entity);
            
            _triggerEntityEvent(entity, Entity.EntityCallbackType.SPAWN );

            // Iterates a copy of the keys, so callbacks registered during the loop cannot break
            // the enumeration.
            foreach (EntityType entityType in m_entityCallbacksToAdd.Keys.ToArray())
            {
                // True when the key has no TypeMask bits. Such keys match through IsA, keys with
                // masked bits match through IsType, and Any matches every entity.
                bool isSpecificType = (entityType & EntityType.TypeMask) == 0;
                if( entityType == EntityType.Any || 
                     (!isSpecificType && entity.IsType(entityType)) || 
                     (isSpecificType && entity.IsA( entityType)) )
                {
                    List<EntityCallback> callbacks = m_entityCallbacksToAdd[entityType];
                    for (int i = 0; i < callbacks.Count; i++)
                    {
                        // A callback with no ofGod applies to the entities of both gods.
                        if ((callbacks[i].ofGod == null) || (callbacks[i].ofGod == entity.OwnerGod))
                            entity.AddCallback(callbacks[i].callbackType, callbacks[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search through both seat lists.
        /// </summary>
        public bool ContainsEntity(Entity e)
        {
            foreach (List<Entity> entityList in m_entitiesPerGod)
            {
                if( entityList != null && entityList.Contains(e)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Clears both callback tables; callbacks already attached to entities stay on them.
        /// </summary>
        public void ClearCallbacks()
        {
            if (m_entityCallbacksToAdd != null)
            {
                m_entityCallbacksToAdd.Clear();    
            }
            if (m_generalEntityCallbacks != null)
            {
                m_generalEntityCallbacks.Clear();
            }
        }

        /// <summary>
        /// Registers a callback for entities added later. With retroactive set, it is also attached
        /// to the existing entities of callback.ofGod, which must then be non-null. For the
        /// existing entities, only types matching by IsType get it, or every entity when ofType is
        /// Any.
        /// </summary>
        public void AddToNewEntitiesCallback(EntityCallback callback, EntityType ofType = EntityType.Any, bool retroactive = false)
        {
            if(m_entityCallbacksToAdd.ContainsKey(ofType) == false) { m_entityCallbacksToAdd[ofType] = new List<EntityCallback>(); }
            m_entityCallbacksToAdd[ofType].Add(callback);
            
            //apply retroactively, if specified
            if (retroactive == true)
            {
                if (callback.ofGod.SeatNumber == 0 || callback.ofGod.SeatNumber == 1)
                {
                    List<Entity> entitiesOfGod = m_entitiesPerGod[callback.ofGod.SeatNumber];
                    if (entitiesOfGod != null)
                    {
                        for (int i = 0; i < entitiesOfGod.Count; i++)
                        {
                            if (ofType == EntityType.Any || entitiesOfGod[i].IsType(ofType))
                            {
                                entitiesOfGod[i].AddCallback(callback.callbackType, callback);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored per type and fired from _triggerEntityEvent; adding the same callback twice makes
        /// it fire twice.
        /// </summary>
        public void AddEntityLifecycleCallback(EntityCallback callback, EntityType type = EntityType.Any)
        {
            if( !m_generalEntityCallbacks.ContainsKey(type) ) { m_generalEntityCallbacks[type] = new List<EntityCallback>(); }
            m_generalEntityCallbacks[type].Add(callback);
        }

        /// <summary>
        /// Removes every entry in that type's list that compares equal to callback. Registrations
        /// under other types stay, and an emptied list stays in the table.
        /// </summary>
        public void RemoveEntityLifecycleCallback(EntityCallback callback, EntityType type = EntityType.Any)
        {
            if( !m_generalEntityCallbacks.ContainsKey(type) ) { return; }

            m_generalEntityCallbacks[type].RemoveAll((entityCallback => { return entityCallback == callback; }));
        }

        /// <summary>
        /// Handles an entity's destruction. First every listed entity, the destroyed one included,
        /// gets OnEntityDestroyed with it. Then the entity is removed from its owner's seat list,
        /// and towers also notify the owner and, if present, the opponent. If the owner is missing,
        /// destroyed or in a seat outside 0..1, the entity is removed from both lists as a
        /// fallback.
        /// </summary>
        public void OnEntityDestroyed(Entity entity)
        {
            foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
            {
                if (entitiesForGod != null)
                {
                    for (int g = 0; g < entitiesForGod.Count; ++g)
                    {
                        entitiesForGod[g].OnEntityDestroyed(entity);
                    }
                }
            }

            bool removedEntity = false;
            // The second test uses Unity's object bool, which is false for a destroyed owner even
            // though the reference is not null.
            if( entity.OwnerGod != null && entity.OwnerGod )
            {
                if (entity.OwnerGod.SeatNumber == 0 || entity.OwnerGod.SeatNumber == 1)
                {
                    if (m_entitiesPerGod[entity.OwnerGod.SeatNumber] != null)
                    {
                        m_entitiesPerGod[entity.OwnerGod.SeatNumber].Remove(entity);
                    }

                    // Set even when the seat list is null, so the fallback only runs when the
                    // owner itself could not be used.
                    removedEntity = true;

                    if (entity.IsA(EntityType.Tower))
                    {
                        entity.OwnerGod.OnTowerDestroyed((Tower) entity);
                        if (entity.OwnerGod.GetOpponent() != null)
                        {
                            entity.OwnerGod.GetOpponent().OnOpponentTowerDestroyed((Tower) entity);
                        }
                    }
                }
            }

            if (!removedEntity) //fallback
            {
                // The log shows whether OwnerGod was null, to tell a missing owner from a
                // destroyed one or a bad seat.
                Debug.LogWarning("failed removing entity, OwnerGod:"+(entity.OwnerGod == null));
                foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
                {
                    if (entitiesForGod != null)
                    {
                        entitiesForGod.Remove(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Drops a returned entity from every list the manager tracks it in, the tower remains
        /// included, so RemoveAllEntities and DestroyFlaggedTowers no longer reach it.
        /// </summary>
        public void OnEntityReturnedToPool( Entity entity )
        {
            if (entity is Tower) { m_towerRemainsToClear.Remove((entity as Tower)); }
            m_pooledEntities.Remove( entity );
            
            foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
            {
                if (entitiesForGod != null)
                {
                    entitiesForGod.Remove(entity);    
                }
            }
        }

        /// <summary>
        /// Starts a group spawn for a god. A count of 0 or less calls back with null at once. For
        /// the local player or an AI, the whole group is counted against the population under the
        /// prefab's SpreadsheetName plus PopCapTag before the coroutine creates anything. Entities
        /// get consecutive network ids NetId, NetId + 1, and so on.
        /// </summary>
        public void SpawnEntities(God forGod, EntitySpawnOptions entitySpawnOptions, Action<GameObject[]> callback = null)
        {
            if (entitySpawnOptions.NumToSpawn <= 0)
            {
                if( callback != null ) { callback(null); }
                return;
            }

            // A NetId of -1 is only logged; spawning goes on with it.
            if (entitySpawnOptions.NetId == -1)
            {
                Debug.LogError("NetId wasn't specified correctly for this spawned entity");
            }

            GameObject[] spawnedEntities = new GameObject[entitySpawnOptions.NumToSpawn];

            if (forGod.IsLocalPlayer() || forGod.IsAI())
            {
                // The prefab must be an Entity here, or the cast yields null and reading
                // SpreadsheetName throws.
                string spreadsheetName = (entitySpawnOptions.Prefab as Entity).SpreadsheetName + entitySpawnOptions.PopCapTag;
                forGod.AddUnitpopAlive(entitySpawnOptions.NetId, spreadsheetName, entitySpawnOptions.NumToSpawn);

            }

            StartCoroutine(_spawnEntitiesRoutine(forGod, entitySpawnOptions, spawnedEntities, callback));
        }

        /// <summary>
        /// Runs synchronously up to its first yield, so the shared formation is placed and all its
        /// points read before another spawn can move it. Each entity is clamped to the nav mesh,
        /// rotated, and created through NetManager with the owner's god id and any instance params.
        /// After the loop, the group gets its level, a nearby rage totem, group registration and
        /// OnGroupSpawnFinished, then the callback.
        /// </summary>
        private System.Collections.IEnumerator _spawnEntitiesRoutine(God forGod, EntitySpawnOptions entitySpawnOptions, GameObject[] ret, Action<GameObject[]> callback)
        {
            Vector3 point = entitySpawnOptions.SpawnPosition;
            Formation formation = _getEntitySpawnFormation(entitySpawnOptions, forGod);
            int entityLevel = -1;
            bool inFormation = formation != null;
            Vector3[] spawnPositions = null;
            if( inFormation)
            {
                spawnPositions = new Vector3[entitySpawnOptions.NumToSpawn];
                for (int i = 0; i < entitySpawnOptions.NumToSpawn; ++i)
                {
                    spawnPositions[i] = formation.GetPointWorldSpace(i);
                }
            }

            // With 5 entities, creation spans 5 frames, one yield after each; a single entity is
            // created without yielding.
            bool delayCreation = entitySpawnOptions.NumToSpawn > 1;
            for (int i = 0; i < entitySpawnOptions.NumToSpawn; ++i)
            {   
                // Checked before every entity. If the game is still running with no winner pending
                // but this god is no longer fighting, a unit prefab's remaining count is taken
                // back out of the population. The coroutine then ends without calling callback,
                // leaving null slots in the array.
                if (!forGod.IsFighting && GameManager.Instance.IsGameInProgress() && !GameManager.Instance.PendingWinnerDeclaration && entitySpawnOptions.Prefab.GetComponent<Unit>())
                {
                    //NOTE: Stop spawning more entites if we're out of time!
                    Entity ent = entitySpawnOptions.Prefab as Entity;
                    // Stopping at i = 2 of 5 returns the 3 units not yet created, starting from id
                    // NetId + 2.
                    forGod.ReduceUnitpopAlive( entitySpawnOptions.NetId + i, ent.SpreadsheetName, entitySpawnOptions.NumToSpawn - i);
                    yield break;
                }

                if (inFormation)
                {
                    point = spawnPositions[i];
                }

                //Clamp to valid point in nav mesh
                point = _clampToNavMesh(entitySpawnOptions, point, inFormation);

                // The rotation is worked out from the clamped point.
                Quaternion rotation = _getLookDirection(entitySpawnOptions, point, inFormation, formation, forGod);

                // The creation payload starts with the owner's god id, followed by any
                // InstanceParams.
                GameNetWriter netWriter = new GameNetWriter(0);
                netWriter.WriteGodId(forGod.GodID);
                if (entitySpawnOptions.InstanceParams != null)
                {
                    netWriter.Append(entitySpawnOptions.InstanceParams);
                }
                GameObject entityGameObject =
                    NetManager.Instance.CreateNetEntity(entitySpawnOptions.Prefab, point, rotation, netWriter,
                        entitySpawnOptions.NetId + i, entitySpawnOptions.PopCapTag).gameObject;

                ret[i] = entityGameObject;
		
        
                Entity entity = entityGameObject.GetComponent<Entity>();
                // Flags the entity as group-spawning; unit prefabs get OnGroupSpawnFinished after
                // the loop.
                entity.SetGroupSpawning(true);

                //if we haven't calculated what level this should be, do that now
                if (entityLevel == -1 && PhotonNetwork.isMasterClient &&
                    (entity != null) && entity.IsA(EntityType.Unit))
                {
                    // The level is decided once per group, on the master client, from the first
                    // unit. A type already spawned takes its current level, one lower when the
                    // count sits exactly on a spawn threshold. A type not yet spawned gets 0.
                    if (UnitLevelingManager.Instance.TypeAlreadySpawned(entity.GetSpecificEntityType(), forGod))
                    {
                        entityLevel = UnitLevelingManager.Instance.GetUnitLevel(entity.GetSpecificEntityType(), forGod);

                        if (UnitLevelingManager.Instance.AtExactSpawnThreshold(entity.GetSpecificEntityType(), forGod))
                        {
                            entityLevel--;
                        }
                    }
                    else
                    {
                        entityLevel = 0;
                    }
                }
                if (delayCreation)
                {
                    yield return null;
                }
            }

            // Only a positive level is applied, to every unit in the group; 0 or the undecided -1
            // leaves units as created.
            if (entityLevel > 0 && PhotonNetwork.isMasterClient)
            {
                for (int i = 0; i < ret.Length; ++i)
                {
                    Entity entity = ret[i].GetComponent<Entity>();
                    if (entity != null && entity.IsA(EntityType.Unit))
                    {
                        (entity as Unit).SetLevel(entityLevel);
                    }
                }
            }
            
            
            // The rage totem is searched for from the group's SpawnPosition, not from each clamped
            // point.
            Entity entityPrefab = entitySpawnOptions.Prefab.GetComponent<Entity>();
            bool unitPrefab = entityPrefab as Unit;
            if (entityPrefab as Unit && 
                entityPrefab.CardName != CardName.FortifyAttacker && //NOTE: These are specifically not supposed to be emboldened by the totem
                entityPrefab.CardName != CardName.Necro_Spawn)
            {
                RageTotem rageTotem = _findClosestFriendlyRageTotem(forGod, entitySpawnOptions.SpawnPosition);
                if (rageTotem)
                {
                    rageTotem.TryEnrageUnits(ret);
                }
            }

            // Only spawns of more than one entity become a unit group.
            if( entitySpawnOptions.NumToSpawn > 1 )
            {
                UnitGroupManager.Instance.AddUnitsToGroup(ret);
            }

            if (unitPrefab)
            {
                foreach (GameObject go in ret)
                {
                    go.GetComponent<Unit>().OnGroupSpawnFinished();
                }
            }

            if (callback != null)
            {
                callback(ret);
            }
        }
        
        /// <summary>
        /// Returns the owner's nearest non-destroyed rage totem whose XZ distance to spawnPos is
        /// within its UnitAttackMaxRange, or null.
        /// </summary>
        private RageTotem _findClosestFriendlyRageTotem(God owner, Vector3 spawnPos)
        {
            float closestDist = float.MaxValue;
            RageTotem closest = null;
            for (int i = 0; i < m_rageTotemListeners.Count; ++i)
            {
                if (m_rageTotemListeners[i].OwnerGod == owner && m_rageTotemListeners[i].IsDestroyed() == false)
                {
                    float squareDist = MathUtil.DistanceXZ(m_rageTotemListeners[i].Position, spawnPos);
                    if (squareDist < closestDist && squareDist <= m_rageTotemListeners[i].CurrentBattleStats.UnitAttackMaxRange)
                    {
                        closest = m_rageTotemListeners[i];
                        closestDist = squareDist;
                    }                   
                }
            }

            return closest;
        }

        /// <summary>
        /// Chooses a spawn rotation. World-aligned spawns get identity. Spawns facing the opponent
        /// half look from the table centre toward the opponent's indicator beam. Formation spawns
        /// face the closest enemy of the formation's preferred type within 20 units, directly if
        /// the nav mesh line is clear, or along the first path leg otherwise. Every other case
        /// faces away from the owning god.
        /// </summary>
        private Quaternion _getLookDirection(EntitySpawnOptions entitySpawnOptions, Vector3 point, bool inFormation, Formation formation, God forGod)
        {
            if (!entitySpawnOptions.WorldAligned)
            {
                if (entitySpawnOptions.SpawnFacingOpponentHalf)
                {
                    God opponent = forGod.GetOpponent();
                    if (opponent)
                    {
                        Vector3 dir = opponent.Seat.IndicatorBeam.transform.position - Map.Instance.TableCenter.position;
                        dir.y = 0;
                        dir.Normalize();
                        return Quaternion.LookRotation(dir, Vector3.up);
                    }

                    return _faceAwayGodDir(point, forGod);
                }
                else if (inFormation)
                {
                    // new WithinRangeParams() leaves AgentType at 0, so closeness here is a path
                    // length, not a straight line. A null opponent gives null and falls back to
                    // facing away.
                    Entity closestEnemy = GetClosestEntityWithinRange(forGod.GetOpponent(),point,20.0f, 
                        formation.GetPrefferedSpawnTarget(), new WithinRangeParams());
                    if (closestEnemy == null)
                    {
                        return _faceAwayGodDir(point, forGod);
                    }

                    Vector3 desiredPos = closestEnemy.GetPos();
                    Vector3 diff = desiredPos - point;

                    NavMeshHit hit;
                    // NavMesh.Raycast returns false when nothing blocks the straight line, so the
                    // unit can face the enemy directly.
                    if (!NavMesh.Raycast(point, desiredPos, out hit, PathUtil.FilterSmallWalkable))
                    {
                        diff.y = 0;
                        return Quaternion.LookRotation(diff.normalized);
                    }

                    Vector3[] path = PathUtil.CalculatePath(point, desiredPos);
                    // path[0] is the start, so path[1] is the first corner to walk toward.
                    if (path.Length > 1)
                    {
                        diff = path[1] - point;
                        diff.y = 0;
                        return Quaternion.LookRotation(diff.normalized);
                    }

                    return _faceAwayGodDir(point, forGod);
                }

                return _faceAwayGodDir(point, forGod);
            }

            return Quaternion.identity;
        }

        /// <summary>
        /// Horizontal direction from the god's position to the point, so the unit looks away from
        /// its owner.
        /// </summary>
        private Quaternion _faceAwayGodDir(Vector3 point, God god)
        {
            Vector3 dir = point - god.transform.position;
            dir.y = 0;
            dir.Normalize();

            return Quaternion.LookRotation(dir);
        }

        /// <summary>
        /// Formation points follow GroupSpawnPosType. SamplePosition snaps to the nearest nav mesh
        /// point within 2.3 units. RayCast traces the nav mesh from the group's SpawnPosition
        /// toward the point and stops at the first edge, so the unit stays reachable from the
        /// centre. Single spawns always sample. When no nav mesh is found, or the ray reaches the
        /// point, it is returned unchanged.
        /// </summary>
        private Vector3 _clampToNavMesh(EntitySpawnOptions entitySpawnOptions, Vector3 point, bool inFormation)
        {
            if (inFormation)
            {
                switch (GroupSpawnPosType)
                {
                    case SpawnTypeEnum.SamplePosition:
                        NavMeshHit hit;
                        if (NavMesh.SamplePosition(point, out hit, SPAWN_RADIUS_TOLERANCE, PathUtil.FilterSmallWalkable))
                        {
                            point = hit.position;
                        }
                        break;
                    case SpawnTypeEnum.RayCast:
                        if (NavMesh.Raycast(entitySpawnOptions.SpawnPosition, point, out hit, PathUtil.FilterSmallWalkable))
                        {
                            point = hit.position;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(point, out hit, SPAWN_RADIUS_TOLERANCE, PathUtil.FilterSmallWalkable))
                {
                    point = hit.position;
                }
            }

            return point;
        }

        /// <summary>
        /// Destroys every listed entity that matches ofType, then removes the matches still in the
        /// lists.
        /// </summary>
        public void DestroyAllEntities(EntityType ofType = EntityType.Any)
        {
            foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
            {
                if (entitiesForGod != null)
                {
                    for (int i = 0; i < entitiesForGod.Count; ++i)
                    {
                        if (_entityMatchesType(entitiesForGod[i], ofType))
                        {
                            entitiesForGod[i].DestroyEntity();
                        }
                    }

                    entitiesForGod.RemoveAll((Entity e) => { return _entityMatchesType(e, ofType); });
                }
            }
        }
        /// <summary>
        /// Destroys the given entities and removes them from both seat lists; Contains makes each
        /// removal a linear search through entities.
        /// </summary>
        public void DestroyAllEntities(List<Entity> entities)
        {
            
            for (int i = 0; i < entities.Count; ++i)
            {
                entities[i].DestroyEntity();
            }

            foreach (List<Entity> entitiesForGod in m_entitiesPerGod)
            {
                if (entitiesForGod != null)
                {
                    entitiesForGod.RemoveAll(entities.Contains);
                }
            }
        }
        
        public void SignalStartOfRound()
        {
        }
        
        /// <summary>
        /// Tears everything down. Flagged tower remains go first. Every live listed entity, and
        /// every pooled entity no longer in a list, is then destroyed or returned to the pool once.
        /// Finally the parent objects are destroyed and both seat lists are reset to null, so the
        /// next AddEntity starts fresh.
        /// </summary>
        public void RemoveAllEntities()
        {
            IsRemovingEntities = true;

            DestroyFlaggedTowers();

            List<Entity> toDestroy = new List<Entity>();
            foreach (List<Entity> entityList in m_entitiesPerGod)
            {
                if( entityList != null )
                {
                    foreach (Entity entity in entityList)
                    {
                        if (entity)
                        {
                            toDestroy.Add(entity);
                        }
                        // Taking listed entities out of the pooled list here stops them from being
                        // added to toDestroy a second time below.
                        m_pooledEntities.Remove(entity);
                    }
                }
            }
            for (int i = 0; i < m_pooledEntities.Count; ++i)
            {
                toDestroy.Add( m_pooledEntities[i] );
            }

            for (int i = 0; i < toDestroy.Count; ++i)
            {
                toDestroy[i].DestroyOrReturnToPool();
            }

            foreach (KeyValuePair<God,GameObject> kvp in m_godParentGOs)
            {
                Destroy(kvp.Value);
            }

            m_godParentGOs.Clear();

            // Null slots make the queries return empty until AddEntity creates the lists again.
            m_entitiesPerGod[0] = m_entitiesPerGod[1] = null;

            m_pooledEntities.Clear();

            IsRemovingEntities = false;
        }


        /// <summary>
        /// Forgets all entities and parent objects without destroying or pooling anything.
        /// </summary>
        public void ClientRemoveAllEntities()
        {
            m_godParentGOs.Clear();

            m_entitiesPerGod[0] = m_entitiesPerGod[1] = null;
        }

        public void FlagTowerRemainsForDestruction(Tower toDestroy)
        {
            m_towerRemainsToClear.Add( toDestroy );
        }

        public void DestroyFlaggedTowers()
        {
            // Works on a copy so the list may change while towers are destroyed; towers already
            // gone fail Unity's bool test and are skipped.
            List<Tower> towers = new List<Tower>(m_towerRemainsToClear);
            for (int i = 0; i < towers.Count; ++i)
            {
                if (towers[i])
                {
                    towers[i].DestroyEntityAndGameObject();
                    m_pooledEntities.Remove(towers[i]);
                }
            }
            m_towerRemainsToClear.Clear();
        }
        
        #region ProfilingUtils

        /// <summary>
        /// Because of the Conditional attribute, calls to Log run only in builds that define
        /// RALRENOR_ENABLE_LOGGING.
        /// </summary>
        [Conditional("RALRENOR_ENABLE_LOGGING")]
        public static void Log(string msg)
        {
            Player player = Player.LocalPlayer;
            God god = player != null ? player.God : null;
            string godStr = god != null ? god.GodIDHash.ToString() : "god null";
            string playerState = player != null ? player.State.ToString() : "player null";
            string godState = god != null ? god.State.ToString() : "god null";

        }
        #endregion
        
        /// <summary>
        /// The same masked-type rule as the queries, used by the DestroyAllEntities overload.
        /// </summary>
        private static bool _entityMatchesType(Entity entity, EntityType ofType = EntityType.Any)
        {
            EntityType entityType = ofType & EntityType.TypeMask;

            return ((int) entityType != 0 && entity.IsType(entityType)) ||
                   ((int) entityType == 0 && entity.IsA(ofType));
        }

        /// <summary>
        /// Invokes each lifecycle callback whose key matches the entity's type, whose callbackType
        /// equals the event and whose ofGod is null or the owner, passing extraValue through. The
        /// keys are copied first, so callbacks may register new types while it runs.
        /// </summary>
        public void _triggerEntityEvent(Entity entity, Entity.EntityCallbackType callbackType, float extraValue = 0.0f)
        {
            foreach (EntityType entityType in m_generalEntityCallbacks.Keys.ToArray())
            {
                bool isSpecificType = (entityType & EntityType.TypeMask) == 0 ;
                if (entityType == EntityType.Any || 
                    (!isSpecificType && entity.IsType(entityType)) ||
                    (isSpecificType && entity.IsA(entityType)))
                {
                    List<EntityCallback> callbacks = m_generalEntityCallbacks[entityType];
                    for (int i = 0; i < callbacks.Count; i++)
                    {
                        if (callbacks[i].callbackType == callbackType)
                        {
                            if ((callbacks[i].ofGod == null) || (callbacks[i].ofGod == entity.OwnerGod))
                                callbacks[i].callback(entity, extraValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Estimates the flight time from the distance, aims at the target point raised by
        /// GetVerticalTargetOffset, and lets the projectile compute its arc's mid height for the
        /// sight check.
        /// </summary>
        private static float _getMidpointHeight(Vector3 sourcePos, Entity entity, float distance, Projectile projectileToUse)
        {
            float flightTime = EntityUtil.FlightTime(distance);
            Vector3 targetPos = entity.GetPos();
            targetPos.y += entity.GetVerticalTargetOffset();

            return projectileToUse.CalculcateMidHeight(sourcePos, targetPos, flightTime);
        }

        /// <summary>
        /// Uses the instance of the given formation prefab, or, when NeedsFormation is set and none
        /// was found, the best formation for the count. It then moves the formation to
        /// SpawnPosition and orients it. Camera uses the flattened camera-to-spawn direction,
        /// TeamFacing uses forward for seat 0 or no god and back otherwise, and Specified keeps
        /// FormationDirection. Returns null when no formation applies.
        /// </summary>
        private Formation _getEntitySpawnFormation(EntitySpawnOptions spawnOptions, God forGod)
        {
            Formation spawnFromFormation = null;
            if (spawnOptions.FormationPrefab != null)
            {
                spawnFromFormation = FormationManager.Instance.GetFormation(spawnOptions.FormationPrefab);
            }

            if (spawnFromFormation == null && spawnOptions.NeedsFormation)
            {
                spawnFromFormation = FormationManager.Instance.GetBestFormation(spawnOptions.NumToSpawn);
            }

            if (spawnFromFormation != null)
            {
                spawnFromFormation.transform.position = spawnOptions.SpawnPosition;
                Vector3 dir = spawnOptions.FormationDirection;
                switch (spawnOptions.FormationOrient)
                {
                    case EntitySpawnOptions.FormationOrientation.Camera:
                        Vector3 camToSpawn = spawnOptions.SpawnPosition - m_cameraTransform.position;
                        camToSpawn.y = 0;
                        camToSpawn.Normalize();
                        dir = camToSpawn;
                        break;
                    case EntitySpawnOptions.FormationOrientation.TeamFacing:
                        if (forGod == null || forGod.SeatNumber == 0)
                        {
                            dir = Vector3.forward;
                        }
                        else
                        {
                            dir = Vector3.back;
                        }
                        break;
                    case EntitySpawnOptions.FormationOrientation.Specified:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                spawnFromFormation.Orient(dir);
            }

            return spawnFromFormation;
        }
        
        public void AddRageTotem(RageTotem listener)
        {
            // A totem stays listed until RemoveRageTotem; destroyed ones are skipped by the
            // search.
            m_rageTotemListeners.Add(listener);
        }

        public void RemoveRageTotem(RageTotem listener)
        {
            m_rageTotemListeners.Remove(listener);
        }

        #region DataStructureOptimizations

        /// <summary>
        /// One snapshot slot: an entity's position, raw type bits and radius, copied so range
        /// checks read a flat array instead of each entity.
        /// </summary>
        private struct EntityPositionAndType
        {
            public Vector3 Position;
            public EntityType EntityType;
            public float Radius;
        }

        /// <summary>
        /// Seat 0's entities fill the start and seat 1's follow directly; the 2048 slots are shared
        /// by both seats.
        /// </summary>
        private EntityPositionAndType[] m_entityPositionAndTypes = new EntityPositionAndType[2048];
        /// <summary>
        /// Start index of each seat in the snapshot.
        /// </summary>
        private int[] m_entityPositionsIndexPerGod = new int[2];
        /// <summary>
        /// End index, one past the last slot, of each seat: with 30 and 20 entities this holds 30
        /// and 50.
        /// </summary>
        private int[] m_entityPositionsSizesPerGod = new int[2];

        /// <summary>
        /// Repacks both seats in order, so a slot index equals the seat's start plus the entity's
        /// index in its list.
        /// </summary>
        private void _collectEntityPositions() 
        {

            m_entityPositionsIndexPerGod[0] = 0;
            m_entityPositionsSizesPerGod[0] = _collectEntitiesFromList(m_entitiesPerGod[0], 0);
            m_entityPositionsIndexPerGod[1] = m_entityPositionsSizesPerGod[0];
            m_entityPositionsSizesPerGod[1] = _collectEntitiesFromList(m_entitiesPerGod[1], m_entityPositionsSizesPerGod[0]);
        }

        /// <summary>
        /// Copies each entity's data from baseIndex on and returns the next free index; a null list
        /// leaves baseIndex unchanged.
        /// </summary>
        private int _collectEntitiesFromList(List<Entity> entities, int baseIndex) 
        {
            if( entities != null )
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    m_entityPositionAndTypes[baseIndex].Position = entities[i].Position;
                    m_entityPositionAndTypes[baseIndex].EntityType = entities[i].m_entityType;
                    m_entityPositionAndTypes[baseIndex].Radius = entities[i].Radius;
                    baseIndex++;
                }
            }

            return baseIndex;
        }

        #endregion
    }
}
