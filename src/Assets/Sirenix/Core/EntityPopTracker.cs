/*
 * Counts living units per unit name so callers can look up population by name. Units are
 * registered either as a run of integer ids or as Entity references, each kept in its own set, and
 * both routes raise or lower one shared table of lowercased names to counts. Removing something
 * that was never tracked changes nothing. A count that would drop below zero is logged and reset
 * to zero. ClearEntityPopTracker empties both sets and the table together.
 */
using System;
using System.Collections.Generic;
using RALRENOR.Entities;
using RALRENOR;
using UnityEngine;
namespace RALRENOR
{
    public class EntityPopTracker
    {
        /// <summary>
        /// Ids registered through the id-range overloads, tracked apart from the Entity set below.
        /// </summary>
        private HashSet<int> m_entityIds           = new HashSet<int>();
        private HashSet<Entity> m_entities       = new HashSet<Entity>();
        /// <summary>
        /// Keyed by lowercased name: the id route uses the sheet name alone, the Entity route uses
        /// the sheet name plus PopCapTag.
        /// </summary>
        private Dictionary<string, int> m_unitPopulations = new Dictionary<string, int>();
        
        public void AddUnitpopAlive(int stardId, string sheetName, int count)
        {
            _adjustPopulation(stardId, sheetName, count, true);
        }

        public void ReduceUnitpopAlive(int startId, string sheetName, int count)
        {
            _adjustPopulation(startId, sheetName, count, false);
        }

        public void AddUnitpopAlive(Entity entity)
        {
            _adjustPopulation(entity, true);
        }

        public void ReduceUnitpopAlive(Entity entity)
        {
            _adjustPopulation(entity, false);
        }

        private void _adjustPopulation(int startId, string sheetName, int count, bool up)
        {
            // Ids run from startId to startId + count - 1, and a count of zero or less does
            // nothing. The first duplicate add or untracked remove returns, so later ids are
            // skipped while earlier ones stay counted: adding (100, "Archer", 3) with 101 already
            // tracked counts 100, then logs and stops, so "archer" rises by one.
            for (int i = 0; i < count; i++)
            {

                int newId = startId + i;
                if (up)
                {
                    if (!m_entityIds.Add(newId))
                    {
                        Debug.LogError("already tracking entity");
                        return;
                    }
                }
                else if (!m_entityIds.Remove(newId))
                    return;
                
                sheetName = sheetName.ToLower();
                if (!m_unitPopulations.ContainsKey(sheetName))
                {
                    m_unitPopulations[sheetName] = 0;
                }
                m_unitPopulations[sheetName] += up ? 1 : -1;
                if (m_unitPopulations[sheetName] < 0)
                {
                    Debug.LogError("bad tracking of population, unit pop is:" + m_unitPopulations[sheetName]);
                    m_unitPopulations[sheetName] = 0;
                }
            }
        }

        private void _adjustPopulation(Entity entity, bool up)
        {
            string unitName = entity.CurrentBattleStats.GoogleSheetUnitName;
            if (up)
            {
                if(!m_entities.Add(entity)){
                    Debug.LogError("already tracking entity");
                    return;
                }   
            }               
            else if (!m_entities.Remove(entity))
                return;
            // PopCapTag is appended before lowercasing, so units that share a sheet name but carry
            // different tags are counted under separate keys.
            unitName += entity.PopCapTag;
            unitName = unitName.ToLower();
            if (!m_unitPopulations.ContainsKey(unitName))
            {
                m_unitPopulations[unitName] = 0;
            }
            m_unitPopulations[unitName] += up ? 1 : -1;
            if (m_unitPopulations[unitName] < 0)
            {
                Debug.LogError("bad tracking of population, unit pop is:" + m_unitPopulations[unitName]);
                m_unitPopulations[unitName] = 0;
            }
        }

        public int GetUnitCount(string unitName)
        {
            int toReturn;
            // The name is looked up exactly as given, so it matches only if it is already
            // lowercased and includes any PopCapTag; unknown names return 0.
            if (m_unitPopulations.TryGetValue(unitName, out toReturn))
                return toReturn;
            return 0;
        }

        public void ClearEntityPopTracker()
        {
            m_entityIds.Clear();
            m_entities.Clear();
            m_unitPopulations.Clear();
        }
    }
}
