using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Entities
{
    public class EntitySet
    {
        private List<Entity> m_entities = new List<Entity>();    // collection of the entities

        public EntitySet() { }
        public EntitySet(List<Entity> entities)
        {
            // Keeps the caller's list itself, not a copy, so changes show on both sides.
            m_entities = entities;
        }

        public void AddEntity(Entity e)
        {
            m_entities.Add(e);
        }

        public void RemoveEntity(Entity e)
        {
            m_entities.Remove(e);
        }

        public int GetNumEntities()
        {
            return m_entities.Count;
        }

        /**
         *  Description: returns the closest entity of the specified type to the specified position
         *  Parameters:
         *      toPos - position to check distance from
         *      ofType - entity type to filter the returned entity by, only entities of the specified type will be returned
         *  Returns: closest entity to position, null if there are no entities within the list
         */
        public Entity GetClosest(Vector3 toPos, EntityType ofType)
        {
            float closestDist = -1f;
            Entity closestEntity = null;

            for (int i = 0; i < m_entities.Count; i++)
            {
                Entity e = m_entities[i];

                // If ofType has bits inside TypeMask, entities are matched with IsType, otherwise
                // with IsA.
                int typeMaskVal = ((int)ofType & (int)EntityType.TypeMask);
                if ((typeMaskVal == 0 || e.IsType(ofType)) && (typeMaskVal != 0 || e.IsA(ofType)))
                {
                    float d = (toPos - e.GetPos()).sqrMagnitude;
                    // Squared distances are enough to order entities. On a tie the earlier entity
                    // in the list stays.
                    if (d < closestDist || closestEntity == null)
                    {
                        closestEntity = e;
                        closestDist = d;
                    }
                }
            }

            return closestEntity;
        }
    }
}
