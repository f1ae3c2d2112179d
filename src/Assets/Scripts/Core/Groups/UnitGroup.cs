/*
 * Keeps a set of selected units moving in formation around one commander unit, and provides a
 * scene manager that builds such groups from game objects. Each frame UpdateUnitFormation reads
 * the commander's position, rotation and path. It then handles each non-commander unit that is
 * active in the group and engaged with nothing or with the group's own target: the unit either
 * pathfinds back toward the commander or is steered directly to its formation slot with
 * pathfinding off. A unit's slot is an index into the formation's offset list, stored in its
 * DesiredPosition. Slots come from an ordered free list in simplified mode, or otherwise, after a
 * short build time, from the shared slot assigner. Speed limits are derived from the commander's
 * path speed, and a death callback on every member removes it from the group.
 */
using System.Collections.Generic;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR
{
    /*
     * Movement group is a group of player units that are 1)the only units that can target the entity being attacked 
     * by the group, and 2) all have the same command entity as the commander in the group.
     * When a unit is added to the group, it is because it is selected to be in the group.
     * 
     */
    public class UnitGroup
    {
        // Positions/slots in formation object must be in a relative offset. So if your character is at 0,0 evey
        // slot should be relative to that, for example (0,0),(1,-1),(-1,-1).
        public Formation FormationObject;
        /// <summary>
        /// Every slot position is computed from this unit's position and rotation; when it is
        /// removed, the first remaining unit takes its place.
        /// </summary>
        private Unit m_commander;
        /// <summary>
        /// Members whose current goal engages this entity, or nothing, keep following the
        /// formation; members engaged with any other entity are left to their own goals.
        /// </summary>
        private Entity m_groupEngagedEntity;
        /// <summary>
        /// CatchUpSpeedRatio times the commander's path speed, used as the top speed when catching
        /// up; ratio 1.5 and speed 4 give 6.
        /// </summary>
        private float m_speedCap;
        /// <summary>
        /// Kept squared so _getActualSpeed can clamp a squared speed before taking a single root (6
        /// gives 36).
        /// </summary>
        private float m_speedCapSquared;
        private float m_commanderSpeed;
        /// <summary>
        /// While false, UpdateUnitFormation does nothing; changed through SetActive and Freeze.
        /// </summary>
        private bool m_groupActive;
        /// <summary>
        /// False until the slot assigner has run; until then non-simplified groups copy the
        /// commander's movement.
        /// </summary>
        private bool m_groupInitialized;

        /// <summary>
        /// SlowDownAmount times the commander's speed: the lowest formation speed, and the fixed
        /// speed used while turning back toward the commander's path.
        /// </summary>
        private float m_minSpeedCalculated;
        private List<Unit> m_units;

        /// <summary>
        /// One instance shared by all members, so LeaveGroup removes exactly the object that was
        /// added.
        /// </summary>
        private EntityCallback m_entDeathCallback;
        /// <summary>
        /// Seconds accumulated toward GROUP_BUILD_TIME; only advanced in non-simplified mode.
        /// </summary>
        private float m_timeElapsed;

        /// <summary>
        /// Seconds of commander copying before slots are assigned; at 60 frames per second this is
        /// about 30 frames.
        /// </summary>
        private const float GROUP_BUILD_TIME = 0.5f;

        /// <summary>
        /// Degrees; at or above this angle _copyCommander points a unit straight at its target
        /// instead of turning it gradually.
        /// </summary>
        private const float SNAP_ROTATION_VAL = 120f;
        /// <summary>
        /// Scales the turn rate of units whose slot is unreachable; _copyCommander also uses it as
        /// the minimum commander path length.
        /// </summary>
        private const float COLLISION_TURN_MOD = 0.1f;

        /// <summary>
        /// In simplified mode slots are dealt in index order as units join and returned when they
        /// leave; there is no timed assignment.
        /// </summary>
        private bool m_simplifiedSlots;
        /// <summary>
        /// Free slot indices, kept in ascending order: taken from the front and put back by
        /// _openSlotInList.
        /// </summary>
        private LinkedList<int> m_simplifiedSlotList;

        /// <summary>
        /// Exposes the group's own list rather than a copy; the slot assigner reads members through
        /// it.
        /// </summary>
        public List<Unit> Units => m_units;

        /// <summary>
        /// Shared by every group; Reset must run before AssignSlots, as _initGroupPosition does.
        /// </summary>
        private static UnitGroupSlotAssigner s_slotAssigner = new UnitGroupSlotAssigner();

        /// <summary>
        /// The units list is kept by reference, so later additions and removals also change the
        /// caller's list; the commander may be one of its entries.
        /// </summary>
        public UnitGroup(Unit commander, List<Unit> units, bool simplifiedSlots = false)
        {
            m_commander = commander;
            m_commander.SetAsCommander();
            m_units = units;
            m_groupActive = true;

            // A single DEATH callback routed to UnitDied, registered on every member below.
            m_entDeathCallback = new EntityCallback(Entity.EntityCallbackType.DEATH, UnitDied, EntityType.Any, null);

            for(int i=0; i<units.Count; i++)
            {
                Unit unit = units[i];
                unit.AddCallback(Entity.EntityCallbackType.DEATH, m_entDeathCallback);
                unit.PlaceInGroup(this);
            }

            // The formation is looked up by the name of the commander's MovementFormation; its
            // offsets are relative to the commander.
            FormationObject = FormationManager.Instance.GetFormation(commander.MovementFormation.name);
            float commanderSpeed = m_commander.PathGetSpeed();
            m_speedCap = FormationObject.CatchUpSpeedRatio * commanderSpeed;
            m_speedCapSquared = m_speedCap * m_speedCap;
            m_minSpeedCalculated = FormationObject.SlowDownAmount * commanderSpeed;
            m_groupInitialized = false;

            // The free list always starts full with 0..Offsets.Count-1, even outside simplified
            // mode.
            m_simplifiedSlots = simplifiedSlots;
            m_simplifiedSlotList = new LinkedList<int>();
            for(int i=0; i < FormationObject.Offsets.Count; i++)
            {
                m_simplifiedSlotList.AddLast(i);
            }
            // In simplified mode each non-commander takes the lowest free index in list order
            // until slots run out; with 5 offsets and units [commander, a, b], a gets 0, b gets 1
            // and {2,3,4} stay free.
            for(int i=0; m_simplifiedSlots && i < units.Count && m_simplifiedSlotList.Count > 0; i++)
            {
                if (units[i] == m_commander)
                {
                    continue;
                }
                units[i].DesiredPosition = m_simplifiedSlotList.First.Value;
                m_simplifiedSlotList.RemoveFirst();
            }
        }

        /// <summary>
        /// In simplified mode the new unit takes the lowest free slot; with the free list empty,
        /// First is null and the access throws.
        /// </summary>
        public void AddUnit(Unit unit)
        {
            unit.AddCallback(Entity.EntityCallbackType.DEATH, m_entDeathCallback);
            unit.PlaceInGroup(this);
            m_units.Add(unit);
            if (m_simplifiedSlots)
            {
                unit.DesiredPosition = m_simplifiedSlotList.First.Value;
                m_simplifiedSlotList.RemoveFirst();
            }
        }

        public Unit GetCommander()
        {
            return m_commander;
        }
               

        /// <summary>
        /// Death path: the callback is not removed here, unlike LeaveGroup.
        /// </summary>
        public void UnitDied(Entity entity, float extraVal)
        {
            RemoveFromGroup(entity);
        }

        /// <summary>
        /// Voluntary exit: the death callback is detached before the unit is dropped, so a later
        /// death does not reach this group.
        /// </summary>
        public void LeaveGroup(Entity entity)
        {
            entity.RemoveCallback(Entity.EntityCallbackType.DEATH, m_entDeathCallback);
            RemoveFromGroup(entity);
        }

        /// <summary>
        /// Freezing deactivates the group and resets every member's speed. Unfreezing reactivates
        /// it and sends each non-commander farther than CatchUpDistanceCutoff on the XZ plane out
        /// of the group.
        /// </summary>
        public void Freeze(bool frozen)
        {
            if(!m_commander)
            {
                return;
            }
            Vector3 commandPos = m_commander.GetPos();

            SetActive(!frozen);

            if (!frozen)
            {
                for (int i = 0; i < m_units.Count; i++)
                {
                    if (!m_units[i].IsCommander())
                    {
                        if (!MathUtil.WithinDistanceXZ(m_units[i].GetPos(), commandPos, FormationObject.CatchUpDistanceCutoff))
                        {
                            m_units[i].LeaveGroup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for the unit. If it is found, the unit is removed from the list, its speed
        /// is reset and, in simplified mode, its slot is returned to the free list; if it is not
        /// found, an exception is thrown.
        /// </summary>
        public void RemoveFromGroup(Entity entity)
        {
            bool foundUnit = false;
            for (int i = 0; i < m_units.Count; i++)
            {
                Unit currentUnit = m_units[i];
                // The cast throws if the entity is not a Unit, but only when the list has at least
                // one member.
                Unit requestedUnit = (Unit)entity;
                if (currentUnit == requestedUnit)
                {
                    m_units.RemoveAt(i);
                    // Only a departing commander triggers promotion, and only when members remain;
                    // the new commander is whatever sits at index 0.
                    if(currentUnit.IsCommander() && m_units.Count > 0)
                    {
                        m_units[0].SetAsCommander();
                        m_commander = m_units[0];
                    }
                    currentUnit.ResetSpeed();
                    if(m_simplifiedSlots)
                    {
                        _openSlotInList(currentUnit.DesiredPosition);
                    }
                    
                    return;
                }
            }
            throw new System.Exception("Trying to remove a unit from a group that isn't in a group!");
        }

        /// <summary>
        /// Per-frame formation step. A group that is inactive returns at once, and one still being
        /// built copies the commander's movement. Otherwise each eligible follower is pathed or
        /// steered toward its slot.
        /// </summary>
        public void UpdateUnitFormation(float delta)
        {
            if (!IsActive())
            {
                return;
            }

            // Simplified groups already have slots, so they skip the build phase.
            if(!m_simplifiedSlots)
            {
                if (!m_groupInitialized)
                {
                    m_timeElapsed += delta;
                    if (m_timeElapsed >= GROUP_BUILD_TIME)
                    {
                        // The first frame that reaches the build time assigns slots and then
                        // continues into normal formation movement in the same call.
                        _initGroupPosition();
                    }
                    else
                    {
                        _copyCommander(delta);
                        return;
                    }
                }
            }

            Vector3 forwards = m_commander.GetForwardDirection();
            Quaternion commanderRotation = m_commander.GetRotation();
            
            Vector3 commandPos = m_commander.GetPos();

            for (int index = 0; index < FormationObject.Offsets.Count; index++)
            {
                Vector3 offset = FormationObject.Offsets[index];
                Vector3 formationDesired = commandPos + offset;

                if (FormationObject.RotateFormationWithCommander)
                {
                    offset = commanderRotation * offset;
                    formationDesired = commandPos + offset;
                }
            }

            // Counters for the fallback line: each unreachable slot gets the next free point along
            // the commander's heading, ahead for front slots and behind for rear ones.
            int positiveLinedUp = 0;
            int negativeLinedUp = 0;
            // Compared against squared distances to avoid a root per unit.
            float distanceFromCommanderSquared = FormationObject.CatchUpDistanceCutoff * FormationObject.CatchUpDistanceCutoff;
            for (int i = 0; i < m_units.Count; i++)
            {
                Unit unit = m_units[i];
                GameObject entity = unit.gameObject;
                Goal currGoal = unit.GetGoalSelector().CurrentGoal;
                Entity targetedEnt = currGoal == null ? null : currGoal.GetEngagedEntity();

                // The commander moves along its own path and is never steered here.
                if (!unit.IsCommander())
                {
                    // check if the units target is the commanders
                    if (targetedEnt == null || targetedEnt == m_groupEngagedEntity)
                    {
                        if (unit.ActiveInGroup)
                        {
                            Vector3 unitPos = unit.GetPos();
                            float distSqFromCommander = Vector3.SqrMagnitude(unitPos - commandPos);
                            NavMeshHit hit;
                            // Only the corner check below uses this result.
                            bool hitNavMesh = PathUtil.RALRENORNavMeshRaycast(unitPos, commandPos, out hit, 
                                                                         PathUtil.FilterSmallWalkable);
                            // Units beyond the catch-up cutoff pathfind to the commander itself,
                            // not to their slot.
                            if (distSqFromCommander > distanceFromCommanderSquared)
                            {
                                _pathfindToCommander(unit, commandPos, distSqFromCommander, delta);
                                continue;
                            }
                            // if the commander is dramatically redirecting it's route and the unit is right
                            // on the inner side of its corner, the unit should path away to get around
                            // the corner
                            else if (hitNavMesh && Vector3.Dot(m_commander.GetForwardDirection(), (unitPos - commandPos).normalized) < 0)
                            {
                                _pathfindToCommander(unit, commandPos, distSqFromCommander, delta);
                                continue;
                            }
                            // DesiredPosition must be a valid index into Offsets, or this throws.
                            Vector3 offset = FormationObject.Offsets[unit.DesiredPosition];

                            if (FormationObject.RotateFormationWithCommander)
                            {
                                offset = commanderRotation * offset;
                            }
                            Vector3 slotPos = commandPos + offset;
                            Vector3 forwardDir = m_commander.GetForwardDirection();

                            bool handledMovement = false;
                            // Unreachable slot: the unit lines up on the commander's forward axis
                            // instead. With LineUpOffset 1.5, the first blocked front slot goes
                            // 1.5 ahead and the second 3 ahead; rear slots go behind in the same
                            // way.
                            if (!_validMove(unitPos, slotPos, forwardDir, unit))
                            {
                                handledMovement = true;
                                if (Vector3.Dot(offset, forwards) >= 0f)
                                {
                                    slotPos = commandPos + forwards * (FormationObject.LineUpOffset * ++positiveLinedUp);
                                }
                                else
                                {
                                    slotPos = commandPos + -forwards * (FormationObject.LineUpOffset * ++negativeLinedUp);
                                }
                            }
                            // Lined-up units pass false and so turn at COLLISION_TURN_MOD times
                            // their normal rate.
                            _moveToDesiredPosition(slotPos, unitPos, unit, delta, !handledMovement);
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the index before the first larger value, so the list stays ascending and the
        /// lowest free slot is reused first; returning 3 to {1,4} gives {1,3,4}, and returning 0
        /// puts it at the front.
        /// </summary>
        private void _openSlotInList(int desiredPos)
        {
            if( m_simplifiedSlotList.Count == 0 || desiredPos < m_simplifiedSlotList.First.Value )
            {
                m_simplifiedSlotList.AddFirst(desiredPos);
                return;
            }
            var curr = m_simplifiedSlotList.First;
            while(curr != null)
            {
                if(desiredPos < curr.Value )
                {
                    m_simplifiedSlotList.AddBefore(curr, desiredPos);
                    return;
                }
                curr = curr.Next;
            }
            m_simplifiedSlotList.AddLast(desiredPos);
        }

        private static void _drawRaycast(bool successfulHit, Vector3 p1, Vector3 p2, float sphereRad, Unit unit)
        {
            if (!successfulHit)
            {
                Gizmos.color = Color.blue;

            }
            else
            {
                Gizmos.color = Color.red;
            }
        }

        private void _drawCircle(Vector3 p, float radius)
        {
            DebugExtension.DrawCircle(p, Gizmos.color, radius);
        }

        private void _drawCircleLine(Vector3 from, Vector3 to, float radius)
        {
            DebugExtension.DrawCircle(to, Gizmos.color, radius);
            Gizmos.DrawLine(from, to);
        }

        /// <summary>
        /// Deactivating resets every member's speed; reactivating changes nothing else.
        /// </summary>
        public void SetActive(bool active)
        {
            m_groupActive = active;

            if (!m_groupActive)
            {
                _resetGroupSpeed();
            }
        }

        /// <summary>
        /// Recomputes the speed limits after the commander's speed changes; with no commander a
        /// speed of 1 is assumed, so the cap equals CatchUpSpeedRatio.
        /// </summary>
        public void RefreshBaseSpeed()
        {
            float commanderSpeed = (m_commander == null) ? 1f : m_commander.PathGetSpeed();
            m_speedCap = FormationObject.CatchUpSpeedRatio * commanderSpeed;
            m_speedCapSquared = m_speedCap * m_speedCap;
            m_minSpeedCalculated = FormationObject.SlowDownAmount * commanderSpeed;
        }

        public bool IsActive()
        {
            return m_groupActive;
        }

        public Entity GetGroupEngagedEntity()
        {
            return m_groupEngagedEntity;
        }

        public void SetGroupEngagedEntity(Entity entity)
        {
            m_groupEngagedEntity = entity;
        }

        /// <summary>
        /// Marks the group initialized before assigning, so assignment happens once per build
        /// phase.
        /// </summary>
        public void _initGroupPosition()
        {

            m_groupInitialized = true;

            s_slotAssigner.Reset(this);
            s_slotAssigner.AssignSlots();
        }


        /// <summary>
        /// Returns a reused buffer that the next call overwrites, so callers must copy it if they
        /// keep it.
        /// </summary>
        public List<Vector3> GetAllSlotPositions()
        {
            return _getAllSlotPositions(m_commander.GetPos());
        }

        /// <summary>
        /// Per-group buffer; its initial capacity of 12 matches the assigner's MAX_SLOTS.
        /// </summary>
        private List<Vector3> s_getAllSlotPositions = new List<Vector3>(12);

        // commandPos - commanders position
        private List<Vector3> _getAllSlotPositions(Vector3 commandPos)
        {
            s_getAllSlotPositions.Clear();

            List<Vector3> result = s_getAllSlotPositions;

            // One world position per formation offset, in offset order, rotated with the commander
            // when the formation asks for it.
            Quaternion commanderRotation = m_commander.GetRotation();

            for (int index = 0; index < FormationObject.Offsets.Count; index++)
            {
                Vector3 offset = FormationObject.Offsets[index];

                if (FormationObject.RotateFormationWithCommander)
                {
                    offset = commanderRotation * offset;
                }

                result.Add(commandPos + offset);
            }

            return result;
        }

        /// <summary>
        /// Called when the group is deactivated, so no member keeps a formation speed.
        /// </summary>
        private void _resetGroupSpeed()
        {
            for (int i = 0; i < m_units.Count; i++)
            {
                m_units[i].ResetSpeed();
            }
        }

        /// <summary>
        /// Turns the unit's pathfinding back on and sends it to the commander's position. Its speed
        /// comes from its distance to the commander, capped by the group's speed cap.
        /// </summary>
        private void _pathfindToCommander(Unit unit, Vector3 commandPos, float distFromCommanderSquared, float delta)
        {
            unit.PathEnable();
            unit.PathMoveTo(commandPos.x, commandPos.y, commandPos.z);

            float speed = _getActualSpeed(distFromCommanderSquared, delta);
            unit.PathSetSpeed(speed);
            unit.SetAnimationSpeed(unit.Renderer.GetMovementAnimationOffset(0), false);
        }

        /// <summary>
        /// Build phase: each active follower heads, with pathfinding off, toward one point ahead on
        /// the commander's path and moves at the commander's speed.
        /// </summary>
        private void _copyCommander(float delta)
        {
            //copy commanders velocity
            Vector3[] commanderPath = m_commander.PathGetPath();
            float actualPath = PathUtil.PathLength(commanderPath);
            //if enough of a path exists
            if (actualPath > COLLISION_TURN_MOD)
            {
                // The look-ahead point is capped by the path length; with a path of 8 and an
                // allowed look-ahead of 3, the point lies 3 along the path.
                float distOnPath = Mathf.Min(actualPath, FormationObject.AllowedLookAheadDistance);
                Vector3 positionAheadOnPath = PathUtil.PointAlongPath(commanderPath, distOnPath);

                for (int i = 0; i < m_units.Count; i++)
                {
                    Unit unit = m_units[i];
                    Vector3 movementPath = positionAheadOnPath - unit.GetPos();
                    if (!unit.IsCommander() && unit.ActiveInGroup)
                    {
                        // disable pathfinding and move the unit manually
                        unit.PathDisable();
                        Vector3 curr = unit.GetPos();
                        movementPath.y = 0;
                        Vector3 forward = unit.GetForwardDirection();
                        // Vector3.Angle gives 0 to 180 degrees, so snapping happens only for
                        // targets well behind the unit's facing.
                        float angleBetween = Vector3.Angle(forward, movementPath);
                        Vector3 finalDir;
                        if (FormationObject.SnapRotAboveValue && angleBetween >= SNAP_ROTATION_VAL)
                        {
                            finalDir = movementPath;
                        }
                        else
                        {
                            // RotateTowards takes a maximum in radians, so TurnSpeed acts as
                            // radians per second; TurnSpeed 2 at delta 0.05 turns at most 0.1 rad.
                            float movementMod = delta * unit.CurrentBattleStats.TurnSpeed;
                            finalDir = Vector3.RotateTowards(forward, movementPath, movementMod, 1f);
                        }
                        // Followers move at the commander's path speed, not their own.
                        Vector3 desiredPos = curr + finalDir.normalized * m_commander.PathGetSpeed() * delta;

                        unit.SetPos(desiredPos);
                        finalDir.y = 0;
                        unit.SetDirection(finalDir.normalized);
                    }
                }
            }
        }

        /// <summary>
        /// Steers the unit one frame toward desiredPos with pathfinding off. Its speed depends on
        /// how far ahead of or behind the slot it is, and fastRotate chooses the full or the
        /// reduced turn rate.
        /// </summary>
        private void _moveToDesiredPosition(Vector3 desiredPos, Vector3 unitPos, Unit unit, float delta, bool fastRotate)
        {
            float lookAhead = FormationObject.AllowedLookAheadDistance;
            unit.PathDisable();

            // up the ideal forward direction
            Vector3 idealDirection = m_commander.GetForwardDirection();
            // Aims one unit past the slot along the commander's heading, so the unit settles into
            // the slot while facing forward.
            Vector3 posDirection = (desiredPos + idealDirection * 1f) - unitPos;
            posDirection = posDirection.normalized;

            Vector3 forwardDir = unit.GetForwardDirection();

            // A negative value means the target lies behind the unit relative to the commander's
            // heading.
            float frontness = Vector3.Dot(posDirection, idealDirection);
            float differenceInDegrees = Vector3.Angle(posDirection, forwardDir);

            // first, if the unit is badly angled, just get the commanders immediate 
            // movement to fix it's angle
            if (FormationObject.NeverLookBack && frontness < 0)
            {
                lookAhead = Mathf.Min(PathUtil.PathLength(m_commander.PathGetPath()), lookAhead);
                posDirection = PathUtil.PointAlongPath(m_commander.PathGetPath(), lookAhead) - unitPos;
                posDirection = posDirection.normalized;

                // Under 10 degrees the facing snaps to the target direction; otherwise it turns at
                // the normal rate.
                if (Vector3.Angle(posDirection, forwardDir) < 10.0f)
                {
                    forwardDir = posDirection;
                }
                else
                {
                    float movementMod = delta * unit.CurrentBattleStats.TurnSpeed;
                    forwardDir = Vector3.RotateTowards(forwardDir, posDirection, movementMod, 1f);
                }


                Vector3 adjusting = forwardDir * (delta * m_minSpeedCalculated);
                unit.SetPos(unitPos + adjusting);
                unit.SetAnimationSpeed(unit.Renderer.GetMovementAnimationOffset(m_minSpeedCalculated), false);
                forwardDir.y = 0;
                forwardDir = forwardDir.normalized;
                unit.SetDirection(forwardDir);
                return;
            }


            // The slot's signed distance along the commander's heading is mapped from the range
            // -0.6..0.6 onto min speed..cap, so units behind their slot speed up and units ahead
            // slow down.
            float value = MathUtil.MapToRange(Vector3.Dot((desiredPos - unitPos), idealDirection), -0.6f, 0.6f, m_minSpeedCalculated, m_speedCap, true);


            unit.SetAnimationSpeed(unit.Renderer.GetMovementAnimationOffset(value), false);

            float movementModifer = delta * unit.CurrentBattleStats.TurnSpeed;
            // Lined-up units turn more slowly, which damps their turning on the fallback line.
            movementModifer *= fastRotate ? 1f : COLLISION_TURN_MOD;


            forwardDir = Vector3.RotateTowards(forwardDir, posDirection, movementModifer, 1f);


            // The move uses the turned facing before its vertical part is cleared; only the facing
            // set on the unit is flattened.
            Vector3 moving = forwardDir * (delta * value);

            forwardDir.y = 0;
            forwardDir = forwardDir.normalized;
            unit.SetDirection(forwardDir);
            unit.SetPos(unitPos + moving);
        }

        private static void _handlesLabel(Vector3 pos, string s)
        {
        }
        

        

        /// <summary>
        /// A slot counts as reachable when a downward ray from 1 above it finds floor within 1.5 on
        /// the layer mask, and the navmesh ray from the unit to a point one step past the slot does
        /// not report a hit.
        /// </summary>
        private bool _validMove(Vector3 unitPos, Vector3 desiredPos, Vector3 idealDirection, Unit unit)
        {
            RaycastHit raycastHit;

            Vector3 upCheckPos = desiredPos + Vector3.up;

            bool floorFound =  Physics.Raycast(upCheckPos, Vector3.down, out raycastHit, 1.5f, 4096);

            Vector3 dir = idealDirection;
            NavMeshHit sphereHit;
            NavMeshQueryFilter filter = PathUtil.FilterSmallWalkable;

            Vector3 targetEnd = desiredPos + dir;

            bool foundSphere = Physics.Raycast(targetEnd + Vector3.up, Vector3.down, out raycastHit, 1.5f, 4096);

            // The end point is dropped onto the floor when one is found, so the navmesh ray runs
            // at ground height.
            if(foundSphere)
            {
                targetEnd = raycastHit.point;
            }

            bool hitNavMesh = PathUtil.RALRENORNavMeshRaycast(unitPos, targetEnd, out sphereHit, filter);
            bool validMove = floorFound && !hitNavMesh;

            _drawRaycast(hitNavMesh, unitPos, targetEnd, .1f, unit);

            return validMove;
        }

        /// <summary>
        /// Returns min(distance / delta, cap): the speed that would close the gap in one frame. A
        /// distance of 0.5 at delta 0.1 gives 5, below a cap of 6; a distance of 10 gives 100,
        /// clamped to 6.
        /// </summary>
        private float _getActualSpeed(float distanceSquared, float delta)
        {
            return Mathf.Sqrt(Mathf.Clamp(distanceSquared / (delta * delta), 0, m_speedCapSquared));
        }
    }

    /// <summary>
    /// Scene singleton that creates groups from selected game objects; a second instance throws in
    /// Awake.
    /// </summary>
    public class UnitGroupManager : MonoBehaviour
    {


        public static UnitGroupManager Instance { get; private set; } = null;

        private List<UnitGroup> m_unitGroups;

        public void Awake()
        {
            if (Instance != null)
            {
                throw new System.Exception("More then one Unit Group Manager in scene, I don't like boats and i don't like water. I'm a man, not a fish!");
            }
            Instance = this;
            m_unitGroups = new List<UnitGroup>();
        }

        /// <summary>
        /// With a custom commander, every object becomes a member, simplifiedSlots is honoured and
        /// the group is not stored in m_unitGroups. Otherwise the first object must be a Unit with
        /// a MovementFormation; it becomes commander, simplified slots are off and the group is
        /// stored. An empty array, or a first unit without a formation, returns null.
        /// </summary>
        public UnitGroup CreateUnitGroup(GameObject[] units, Unit customCommander = null, bool simplifiedSlots = false)
        {
            if (customCommander != null)
            {
                List<Unit> allUnitsParam = new List<Unit>();
                for (int i = 0; i < units.Length; i++)
                {
                    // Objects without a Unit component add null entries.
                    allUnitsParam.Add(units[i].GetComponent<Unit>());
                }
                return new UnitGroup(customCommander, allUnitsParam, simplifiedSlots);
            }
            else if (units.Length != 0)
            {
                Unit commander = units[0].GetComponent<Unit>();

                if (commander == null)
                {
                    Debug.LogError("Should only add units to unit group manager!");
                    return null;
                }
                else if (commander.MovementFormation != null)
                {
                    List<Unit> allUnitsParam = new List<Unit>();
                    allUnitsParam.Add(commander);
                    for (int i = 1; i < units.Length; i++)
                    {
                        Unit unit = units[i].GetComponent<Unit>();
                        allUnitsParam.Add(unit);
                    }
                    UnitGroup unitGroup = new UnitGroup(commander, allUnitsParam);
                    m_unitGroups.Add(unitGroup);
                    return unitGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Same construction as the default path of CreateUnitGroup, but the new group is only
        /// stored, not returned.
        /// </summary>
        public void AddUnitsToGroup(GameObject[] units)
        {
            if (units.Length != 0)
            {
                Unit commander = units[0].GetComponent<Unit>();

                if (commander == null)
                {
                    Debug.LogError("Should only add units to unit group manager!");
                    return;
                }
                else if (commander.MovementFormation != null)
                {
                    List<Unit> allUnitsParam = new List<Unit>();
                    allUnitsParam.Add(commander);
                    for (int i = 1; i < units.Length; i++)
                    {
                        Unit unit = units[i].GetComponent<Unit>();
                        allUnitsParam.Add(unit);
                    }

                    m_unitGroups.Add(new UnitGroup(commander, allUnitsParam));
                }
            }
        }
    }

    /// <summary>
    /// Assigns formation slots by splitting slots and units into the two sides of the commander and
    /// choosing, per side, the combination of slots with the lowest total squared distance. Its
    /// buffers and commander are static, so one assignment runs at a time.
    /// </summary>
    class UnitGroupSlotAssigner
    {


        private const int MAX_SLOTS = 12;
        private static List<int> s_allChoices = new List<int>(MAX_SLOTS);
        private static List<int>[] s_allChoices_parts = new List<int>[] { new List<int>(MAX_SLOTS + 1), new List<int>(MAX_SLOTS + 1) };
        private static List<Vector3> s_allSlotPositions = new List<Vector3>(MAX_SLOTS);
        private static CombinationGetter m_combGetter = new CombinationGetter();
        private static List<Unit> s_allNoncommanderUnits = new List<Unit>(MAX_SLOTS);
        private static List<Unit>[] s_allNoncommanderUnits_parts = new List<Unit>[] { new List<Unit>(MAX_SLOTS), new List<Unit>(MAX_SLOTS) };

        /// <summary>
        /// Both comparisons read s_commander, so Reset must run before any sort.
        /// </summary>
        private static System.Comparison<Unit> s_unitComparison = (Unit x, Unit y) =>
        {
            var x_sideOfCommander = _sideOfCommander(x.Position);
            var y_sideOfCommander = _sideOfCommander(y.Position);

            return x_sideOfCommander.CompareTo(y_sideOfCommander);
        };

        private static System.Comparison<int> s_intComparison = (int x, int y) =>
        {
            var x_sideOfCommander = _sideOfCommander(s_allSlotPositions[x]);
            var y_sideOfCommander = _sideOfCommander(s_allSlotPositions[y]);

            return x_sideOfCommander.CompareTo(y_sideOfCommander);
        };




        public static void Init()
        {

        }

        private static Unit s_commander = null;
        private List<Unit> m_units;
        private UnitGroup m_unitGroup;

        public void Reset(UnitGroup unitGroup)
        {
            s_commander = unitGroup.GetCommander();
            m_units = unitGroup.Units;
            m_unitGroup = unitGroup;
        }

        public void AssignSlots()
        {
            // Takes the group's reused slot buffer directly; it stays valid only until that
            // group's next GetAllSlotPositions call.
            s_allSlotPositions = m_unitGroup.GetAllSlotPositions();

            s_allChoices.Clear();
            for (int i = 0; i < s_allSlotPositions.Count; i++)
                s_allChoices.Add(i);

            _sort(s_allChoices);

            s_allNoncommanderUnits.Clear();
            foreach (Unit unit in m_units)
                if (!unit.IsCommander())
                    s_allNoncommanderUnits.Add(unit);

            _sort(s_allNoncommanderUnits);

            // Each list is split in two, the first half holding floor(n/2) items, so with 5 slots
            // and 4 units the halves are 2+3 slots and 2+2 units.
            _split(s_allChoices, s_allChoices_parts[0], s_allChoices_parts[1]);
            _split(s_allNoncommanderUnits, s_allNoncommanderUnits_parts[0], s_allNoncommanderUnits_parts[1]);

            var allUnits = s_allNoncommanderUnits_parts;

            for (int partIndex = 0; partIndex < s_allChoices_parts.Length; partIndex++)
            {
                var subChoices = s_allChoices_parts[partIndex];
                var units = allUnits[partIndex];

                List<List<int>> combinations = m_combGetter.GetCombinations(subChoices);

                List<int> bestCombo = null;
                float bestComboValue = float.MaxValue;

                foreach (List<int> combo in combinations)
                {
                    // Sums squared distances, breaking off once the running sum reaches the best
                    // so far; equal totals keep the earlier combination. With combos [0,1]
                    // totalling 5 and [1,0] totalling 3, [1,0] wins.
                    float totalDistanceSq = 0;
                    bool exceedsBest = false;
                    for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
                    {
                        // The combination is indexed by unit position in the half, so it needs at
                        // least as many entries as that half has units.
                        int slot = combo[unitIndex];

                        totalDistanceSq += MathUtil.DistanceSq(s_allSlotPositions[slot], units[unitIndex].Position);

                        if (totalDistanceSq >= bestComboValue)
                        {
                            exceedsBest = true;
                            break;
                        }
                    }

                    if (exceedsBest)
                    {
                        continue;
                    }

                    bestComboValue = totalDistanceSq;
                    bestCombo = combo;
                }
                

                for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
                {
                    Unit unit = units[unitIndex];
                    unit.DesiredPosition = bestCombo[unitIndex];
                    // Only units currently active in the group have pathfinding turned off.
                    if (unit.ActiveInGroup)
                        unit.PathDisable();
                }
            }
            

        }

        private void _sort(List<Unit> list)
        {
            list.Sort(s_unitComparison);
        }

        private void _sort(List<int> list)
        {
            list.Sort(s_intComparison);
        }

        private void _split<T>(IList<T> array, IList<T> start, IList<T> end)
        {
            start.Clear();
            end.Clear();

            for (int i = 0; i < array.Count; i++)
            {
                if (i < array.Count / 2)
                    start.Add(array[i]);
                else
                    end.Add(array[i]);
            }
        }

        /// <summary>
        /// The y of cross(offset, forward) gives the side: with forward +z, a point at x=2 gives -2
        /// and one at x=-2 gives +2, so ascending sorts put the commander's right side first.
        /// </summary>
        private static float _sideOfCommander(Vector3 pos)
        {
            return Vector3.Cross(pos - s_commander.Position, s_commander.GetForwardDirection()).y;
        }
    }

    
}
