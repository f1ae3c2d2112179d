/*
 * On the Necromancer's death, after the base DieGoal begins, every minion in the shared list has
 * its health set to 0.
 */
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;

namespace RALRENOR.Units.Goals
{
    internal class NecromancerDieGoal : DieGoal
    {
        private List<SummonedMinion> m_minions;
        
        /// <summary>
        /// The list object is shared with the owner, so it holds whichever minions exist when death
        /// begins.
        /// </summary>
        public NecromancerDieGoal(Entity owner, ref List<SummonedMinion> minions) : base(owner, null, -1f, true, false)
        {
            m_minions = minions;
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            
            for (int i = 0; i < m_minions.Count; ++i)
            {
                m_minions[i].Health = 0; // clear out their health so they don't appear alive to anything else
            }
        }
    }
}
