/*
 * Exposes the game's entities as TestEntity objects, creating each one on first request and then
 * returning the cached one on later calls. AddEntity and RemoveEntity throw
 * NotImplementedException.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using RALRENOR.Pathfinding;
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Units;

namespace RALRENOR.AI
{

    public class GameEntityManager : IEntityManager
    {
        private IGod m_god;

        public List<TestEntity> GetEntitiesOfGod( IGod god, EntityType ofType = EntityType.Any )
        {
            // m_god must be set before the query, since _createTestEntity reads it; ToList runs
            // the conversion at once while it holds this god.
            m_god = god;
            return EntityManager.Instance.GetEntitiesOfGod( god.GetGameGod, ofType ).Select( _createTestEntity ).ToList();
        }

        public void AddEntity( IGod god, TestEntity entity )
        {
            throw new System.NotImplementedException();
        }

        public void RemoveEntity( TestEntity entity )
        {
            throw new System.NotImplementedException();
        }

        private TestEntity _createTestEntity( Entity e )
        {
            TestEntity testEntity;
            // A cached TestEntity keeps the god it was created for, even when a later call asks
            // through another god.
            if ( m_entityMap.TryGetValue( e, out testEntity ) ) return testEntity;

            return m_entityMap[e] = TestEntity.Create( e, m_god, new DumbPool<TestEntity>( () => new TestEntity( "scenario" ) ) );
        }

        private Dictionary<Entity, TestEntity> m_entityMap = new Dictionary<Entity, TestEntity>();
    }

}
