/*
 * Asset pairing shared simulation data with a per-card table of entity settings.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    [CreateAssetMenu(menuName = "RALRENOR/AI/BattleSimInfo")]
    public class BattleSimInfo : ScriptableObject
    {
        public CommonData CommonData;

        [TableList]
        public List<EntityInfo> EntityInfos;

        public EntityInfo GetEntityInfos(CardName cardName)
        {
            // Indexes by the enum's integer value, so the list order must follow the enum.
            return EntityInfos[(int)cardName];
        }
    }
}
