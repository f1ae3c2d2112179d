/*
 * Keeps rings of claimable standing positions around an entity so that units attacking it spread
 * out. _init, reached through OnReset or the editor button, computes every slot position from
 * Config's rings, drops slots the nav mesh blocks, and builds the region WithinRange tests
 * against. GetAndClaimSlot picks the ring that best fits a unit's tower attack range and hands out
 * the nearest free slot as a SlotToken. Update frees any claimed slot whose unit's current goal is
 * no longer engaged with this entity. Slots must be built before they are claimed or ranges are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace RALRENOR.Units
{
    public class UnitSlots : MonoBehaviour
    {
        /// <summary>
        /// A null Owner means the slot is free; a null Position means the nav mesh check rejected
        /// it and it is never handed out.
        /// </summary>
        public class Slot
        {
            public Unit Owner;
            public Vector3? Position;

            public override string ToString()
            {
                return Position != null ? $"{Owner} {Position.Value.ToString("F2")}" : $"{Owner} invalid pos";
            }
        }
        
        /// <summary>
        /// Ring definitions: radius, slots per pass, number of passes, noise, grace, agent type and
        /// debug settings.
        /// </summary>
        public UnitSlotConfig Config;

        /// <summary>
        /// One array per Config ring, each holding NumSlotsPerRing * TimesAround slots; slotIdx /
        /// NumSlotsPerRing gives the pass around the ring.
        /// </summary>
        Slot[][] m_rings;
        /// <summary>
        /// Created once; GetRandom(slotIdx) scaled by the ring's Noise gives each slot its radius
        /// offset.
        /// </summary>
        private StaticRandom m_random;

        private NavMeshPolyRegion m_polyRegion;

        /// <summary>
        /// Tokens issued by GetAndClaimSlot and scanned on each Update.
        /// </summary>
        private List<SlotToken> m_slotTokens = new List<SlotToken>();

        private Entity m_ownerEntity;
        /// <summary>
        /// Weight given to invalid slots and to rings whose radius the unit's range does not
        /// exceed.
        /// </summary>
        private const float BAD_WEIGHT = 1000f;


        public void OnReset(Vector3 pos)
        {
            _init(pos);
        }

        [Sirenix.OdinInspector.Button]
        void _init(Vector3 pos)
        {
            // m_ownerEntity may be null, in which case Update never frees slots.
            m_ownerEntity = GetComponent<Entity>();
            _checkInitRandom();
            _initSlots(pos);
            m_polyRegion = new NavMeshPolyRegion(pos, 1.5f, 16);
        }

        private void _initSlots(Vector3 pos)
        {
            // Array.Resize creates the arrays on first use and keeps existing Slot objects, so
            // their owners survive a re-init and only positions are recomputed.
            Array.Resize(ref m_rings, Config.Rings.Length);
            for (int ringIdx = 0; ringIdx < Config.Rings.Length; ringIdx++)
            {
                UnitSlotConfig.SlotRing ring = Config.Rings[ringIdx];
                Array.Resize(ref m_rings[ringIdx], ring.NumSlotsPerRing*ring.TimesAround);

                for (int slotIdx = 0; slotIdx < ring.NumSlotsPerRing * ring.TimesAround; slotIdx++)
                {
                    if (m_rings[ringIdx][slotIdx] == null)
                        m_rings[ringIdx][slotIdx] = new Slot();

                    Slot slot = m_rings[ringIdx][slotIdx];

                    // A slot the nav mesh check rejects gets a null Position.
                    if (_getSlotPosition(slotIdx, ring, pos, m_random.GetRandom(slotIdx) * ring.Noise, out Vector3 slotPos))
                    {
                        slot.Position = slotPos;
                    }
                    else
                    {
                        slot.Position = null;
                    }
                }
            }
        }

        private void _checkInitRandom()
        {
            if (m_random == null)
                m_random = new StaticRandom(100, -1f, 1f, false);
        }

        public void Update()
        {
            if (m_ownerEntity)
            {
                _ejectUninterestedUnits();
            }
        }

        void _ejectUninterestedUnits()
        {
            // A slot is freed when its unit has no current goal or is engaged with something other
            // than this entity; the token itself stays in the list.
            for (int i = 0; i < m_slotTokens.Count; i++)
            {
                SlotToken slotToken = m_slotTokens[i];
                Slot slot = slotToken.Slot;

                Unit assignedUnit = slot.Owner;
                if (assignedUnit != null)
                {
                    Unit unit = assignedUnit;
                    Goal currentGoal = unit.GetGoalSelector()?.CurrentGoal;
                    if (currentGoal?.GetEngagedEntity() != m_ownerEntity)
                    {
                        slot.Owner = null;
                    }
                }
            }
            m_slotTokens.RemoveAll(st => st.UnitSlots == null);
        }

        public SlotToken GetAndClaimSlot(Unit unit)
        {
            UnitSlotConfig.SlotRing ring = _getRing(unit);
            // Searches pass by pass; within a pass, free valid slots are ordered by squared
            // distance to the unit, and the first pass with any free slot wins even if a later
            // pass has a closer one. Example: 8 slots and 2 passes gives slots 0–7, then 8–15.
            // Returns null when all are taken.
            for (int idx = 0; idx < ring.TimesAround; idx++)
            {
                int idxOfRing = Array.IndexOf(Config.Rings, ring);
                int numSlotsPerRing = ring.NumSlotsPerRing;

                Slot first =
                m_rings[idxOfRing]
                .Skip(idx*numSlotsPerRing)
                .Take(numSlotsPerRing)
                .Where(s => s.Owner == null) //no unit claimed it
                .Where(s=>s.Position!=null) //is a valid position
                .OrderBy(s => _closeSlotWeight(s, unit)) //closest to current unit position
                .FirstOrDefault();
                
                if (first != null && first.Position != null)
                {
                    first.Owner = unit;
                    SlotToken st = new SlotToken(unit, first, this, ring);
                    m_slotTokens.Add(st);
                    return st;
                }
            }
            return null;
        }

        private float _closeSlotWeight(UnitSlots.Slot slot, Entity entity)
        {
            // Squared distance avoids a square root, and invalid slots sort last.
            return slot.Position != null ? MathUtil.DistanceSq(slot.Position.Value, entity.Position) : BAD_WEIGHT;
        }

        //could also check "in slot" generically by doing projection to the radius but meh
        //ring is ignored or not, calling GetAndClaimSlot will check if this entity should
        // ignore any engagements
        public bool WithinRange(Entity entity)
        {
            // Types on the ignore list are never in range; otherwise the unit must be within its
            // ring's EngageSlotRadius on XZ and inside the nav region.
            if (Config.IgnoreList.Any(entity.IsType))
                return false;

            float radius = _getRing(entity).EngageSlotRadius;
            return MathUtil.WithinDistanceXZ(transform.position, entity.Position, radius) &&
                   m_polyRegion.IsPointInside(entity.Position);
        }

        /// <summary>
        /// Chooses the ring with the smallest positive gap between the unit's TowerAttackMaxRange
        /// and the ring radius. Example: radii 1, 2, 3 with range 2.5 give weights 1.5, 0.5 and
        /// 1000, so radius 2 is chosen. If the range exceeds no radius, every weight is 1000 and
        /// ring 0 is chosen; null comes back only when there are no rings.
        /// </summary>
        private UnitSlotConfig.SlotRing _getRing(Entity entity)
        {
            float unitRange = entity.CurrentBattleStats.TowerAttackMaxRange;

            float minWeight = 1000000f;
            int optimalRing = -1;
            for (int ringIdx = 0; ringIdx < Config.Rings.Length; ringIdx++)
            {
                UnitSlotConfig.SlotRing ring = Config.Rings[ringIdx];
                float weight = _ringWeight(ring, unitRange);
                if (weight < minWeight)
                {
                    minWeight = weight;
                    optimalRing = ringIdx;
                }
            }

            if (optimalRing == -1)
                return null;

            return Config.Rings[optimalRing];
        }

        private float _ringWeight(UnitSlotConfig.SlotRing ring, float unitRange)
        {
            return unitRange > ring.Radius ? unitRange - ring.Radius : BAD_WEIGHT;
        }

        private bool _getSlotPosition(int slotIdx, UnitSlotConfig.SlotRing ring, 
            Vector3 center, float radiusOffset, 
            out Vector3 slotPos)
        {
            // Slot angle = slotIdx * 2π/N plus half a step per pass. Example: N = 4 puts pass 0 at
            // 0°, 90°, 180° and 270°, and slot 5 at 450° + 45°, which is 135°. Sin on x and cos on
            // z put angle 0 on +z.
            float delta = Mathf.PI * 2f / ring.NumSlotsPerRing;
            float rads = slotIdx * delta;
            
            //do a half angle offset for alternating slot rings
            int turn = slotIdx/ring.NumSlotsPerRing;
            rads += turn * delta*0.5f;

            float radius = ring.Radius + radiusOffset;
            Vector3 offset = new Vector3(Mathf.Sin(rads), 0, Mathf.Cos(rads)) *
                             radius;
            slotPos = center + offset;

            //figure out if we're going through a wall
            NavMeshHit hit;
            
            NavMeshQueryFilter filter = _getRingRaycastFilter(ring);
            // If the ray from the center hits an edge, dot is the fraction of the offset
            // travelled; below NavMeshGrace the slot is rejected, otherwise it moves to the hit
            // point. Example: radius 2 with a hit after 1.5 gives 0.75.
            if (NavMesh.Raycast(center, slotPos, out hit, filter))
            {
                //find how far into the slot we got...
                Vector3 distTravelled = hit.position - center;
                Vector3 norm = offset.normalized;
                float dot = Vector3.Dot(distTravelled, norm) / offset.magnitude;
                
                slotPos = hit.position;
                if (dot < ring.NavMeshGrace)
                {
                    return false;
                }
            }
            
            //snap to the nearest nav region (will clip into wall)
            if (NavMesh.SamplePosition(slotPos, out hit, 2f, filter))
            {
                Vector3 dir = (hit.position - center).normalized;
                slotPos = center + dir * radius;
            }
            return true;
        }

        /// <summary>
        /// Only "Small" and "Medium" agent types are mapped; any other value logs an error and uses
        /// the small filter.
        /// </summary>
        private static NavMeshQueryFilter _getRingRaycastFilter(UnitSlotConfig.SlotRing ring)
        {
            if (ring.AgentType == "Small")
                return PathUtil.FilterSmallWalkable;
            if (ring.AgentType == "Medium")
                return PathUtil.FilterMediumWalkable;

            RALRENORLog.Error("no support for filter size:" + ring.AgentType);
            return PathUtil.FilterSmallWalkable;
        }

        /// <summary>
        /// Records the slot position at claim time; InSlot tests XZ distance to it against the
        /// ring's DistFromSlot.
        /// </summary>
        public class SlotToken
        {
            private readonly UnitSlotConfig.SlotRing m_ring;
            private Unit m_occupiedBy;
            public Slot Slot { get; private set; }
            public Vector3 Position { get; private set; }

            public UnitSlots UnitSlots { get; private set; }

            public SlotToken(Unit unit, Slot slot, UnitSlots unitSlots, UnitSlotConfig.SlotRing ring)
            {
                m_ring = ring;
                Slot = slot;
                Position = slot.Position.Value;
                UnitSlots = unitSlots;
                m_occupiedBy = unit;
            }

            public bool InSlot(Entity entity)
            {
                return MathUtil.WithinDistanceXZ(entity.Position, Position, m_ring.DistFromSlot);
            }

            /// <summary>
            /// Compares with the unit recorded at claim time, not with Slot.Owner, so it stays true
            /// after Update frees the slot.
            /// </summary>
            public bool OccupiedBy(Unit unit)
            {
                return m_occupiedBy == unit;
            }
        }

        //just for debug drawing
        public void OnDrawGizmos()
        {
            if (Config != null && Config.DrawDebugAlways)
            {
                _drawGizmos();
            }
        }

        public void OnDrawGizmosSelected()
        {
            if (Config != null && !Config.DrawDebugAlways)
            {
                _drawGizmos();
            }
        }

        public void _drawGizmos()
        {
            // Rebuilds every slot position at the current transform position on each draw; owners
            // are kept.
            _init(transform.position);
            UnitSlotConfig config = Config;

            for (int ringIdx = 0; ringIdx < config.Rings.Length; ringIdx++)
            {
                Slot[] rings = m_rings[ringIdx];

                UnitSlotConfig.SlotRing ring = config.Rings[ringIdx];
                Color ringColor = ring.DebugColor;
                for (int slotIdx = 0; slotIdx < ring.NumSlotsPerRing * ring.TimesAround; slotIdx++)
                {
                    Unit owner = rings[slotIdx].Owner;
                    // Claimed slots are drawn red, each labeled with its pass index and linked by
                    // a line to its owner.
                    Color slotColor = owner != null ? Color.red : ringColor;
                    Vector3? slotPos = rings[slotIdx].Position;

                    if (slotPos != null)
                    {
                        Vector3 pos = slotPos.Value;
                        int ringCount = slotIdx/ring.NumSlotsPerRing;
                        
                        DrawUtil.DrawString($"{ringCount}", pos + Vector3.forward*0.04f*ringCount);
                        DebugExtension.DebugCircle(pos, slotColor,
                            MathUtil.MapToRange(ringCount, 0, 4, .1f, 0.08f));
                        if (owner)
                        {
                            Debug.DrawLine(pos, owner.Position, slotColor);
                        }
                    }
                }

                //draw the ring
                DebugExtension.DebugCircle(transform.position, ringColor, ring.EngageSlotRadius);
            }
            Gizmos.color = Color.cyan;
            m_polyRegion.DrawGizmos();
        }
    }
}
