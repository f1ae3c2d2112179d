using RALRENOR.Entities;
using RALRENOR.OptNet;
using UnityEngine;

namespace RALRENOR.Units
{
    /// <summary>
    /// Minion that is spawned from a master unit and controlled as an agent.
    /// </summary>
    public abstract class SummonedMinion : Unit
    {
        #region public functions
        /// <summary>
        /// Each minion decides which of its goals receive the target and how its master is found.
        /// </summary>
        public abstract void SetTarget(Entity target);
        public abstract Unit GetMaster();

        #endregion

    }
}
