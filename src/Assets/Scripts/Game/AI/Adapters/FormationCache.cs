/*
 * Snapshots every formation of the manager once at construction as a list of child offsets from
 * the formation's own position, in child order. Later transform changes are not seen.
 * GetFormationPos returns the stored list itself and throws KeyNotFoundException for formations
 * not known at construction.
 */
using System.Collections.Generic;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR.AI
{

    public class FormationCache
    {
        public FormationCache( FormationManager fm )
        {
            foreach ( var goFormation in fm.Formations )
            {
                var formation = goFormation.GetComponent<Formation>();
                var posList = new List<Vector3>();
                for ( var i = 0; i < formation.transform.childCount; ++i )
                {
                    var localPos = formation.transform.GetChild( i ).position - formation.transform.position;
                    posList.Add( localPos );
                }

                m_formationMap[formation] = posList;
            }
        }

        public List<Vector3> GetFormationPos( Formation formation )
        {
            return m_formationMap[formation];
        }

        private Dictionary<Formation, List<Vector3>> m_formationMap = new Dictionary<Formation, List<Vector3>>();
    }

}
