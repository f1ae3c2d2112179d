using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR.AI
{
    /// <summary>
    /// Common data across all AIMapData files
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/AI/AIMapCommonData")]
    public class AIMapCommonData : ScriptableObject
    {
        /// <summary>
        /// Shared by every AIMapData; AIMap reads TacticsData through here.
        /// </summary>
        public AITacticsData TacticsData;
        public FormationManager FormationManager;
    }
}
