/*
 * Links live game entities to their TestEntity copies and then turns each unit's current target
 * into an index. Call Reset, then AddEntity for every entity, then PatchTargets, because a target
 * added after patching stays at -1. The index is the target's position in its own seat's list.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR.Units;
using RALRENOR.Units.Goals;
using JetBrains.Annotations;

namespace RALRENOR.AI
{

    public class EntityTargetPatcher
    {
        public EntityTargetPatcher()
        {
            // One list per seat, indexed by SeatNumber, so only seats 0 and 1 can be added; any
            // other seat number throws on the list index.
            m_entities = new List<List<Entity>>
            {
                new List<Entity>( 128 ),
                new List<Entity>( 128 )
            };
        }

        public void Reset()
        {
            foreach ( var e in m_entities )
            {
                e.Clear();
            }
            m_entityMap.Clear();
            m_entityToIndex.Clear();
        }

        public void AddEntity( [NotNull] God god, [NotNull] Entity e, [NotNull] TestEntity testEntity )
        {
            if ( god == null )
            {
                throw new ArgumentNullException( "god" );
            }

            if ( e == null )
            {
                throw new ArgumentNullException( "e" );
            }

            if ( testEntity == null )
            {
                throw new ArgumentNullException( "testEntity" );
            }

            // Indices count within each seat, so the first entity of seat 0 and the first of seat
            // 1 both get 0.
            m_entityToIndex[e] = m_entities[god.SeatNumber].Count;

            m_entities[god.SeatNumber].Add( e );
            // Dictionary.Add throws if the same entity is added twice before a Reset.
            m_entityMap.Add( e, testEntity );
        }

        public void PatchTargets()
        {
            foreach ( var pair in m_entityMap )
            {
                var e = pair.Key;
                var testEntity = pair.Value;
                var target = _getTarget( e );
                // A target that was never registered, or a missing target, is stored as -1.
                if ( target != null && m_entityMap.ContainsKey( target ) )
                {
                    testEntity.RuntimeData.TargetIdx = m_entityToIndex[target];
                }
                else
                {
                    testEntity.RuntimeData.TargetIdx = -1;
                }
            }
        }

        /// <summary>
        /// Only a Unit whose current goal is an ITargetEntityGoal has a target here; every other
        /// entity gives null.
        /// </summary>
        private static Entity _getTarget( [NotNull] Entity e )
        {
            if ( e == null )
            {
                throw new ArgumentNullException( "e" );
            }

            var unit = e as Unit;
            if ( unit != null )
            {
                var targetGoal = unit.GetGoalSelector().CurrentGoal as ITargetEntityGoal;
                if ( targetGoal != null )
                {
                    return targetGoal.Target;
                }
            }
            return null;
        }

        private List<List<Entity>> m_entities;
        private Dictionary<Entity, TestEntity> m_entityMap = new Dictionary<Entity, TestEntity>();
        private Dictionary<Entity, int> m_entityToIndex = new Dictionary<Entity, int>();
    }

}
