using System;
using System.Collections.Generic;

namespace RALRENOR.AI
{
	[Serializable]
	public class TrapSusserOuter
	{
		/// <summary>
		/// Registers a callback with EntityManager.Instance for the TRAP_TRIGGERED lifecycle event,
		/// passing the opponent god along with the callback. SetOppMagic should precede
		/// OnStartOfWar, which turns the recorded magic into expected traps.
		/// </summary>
		public TrapSusserOuter(God god,IEntityManager entityManager)
		{
			m_god = god;

            RALRENOR.Entities.EntityManager.Instance.AddEntityLifecycleCallback(new RALRENOR.Entities.EntityCallback(
	            RALRENOR.Entities.Entity.EntityCallbackType.TRAP_TRIGGERED,
	            (entity, value) =>
	            {
		            // HashSet.Add returns false for a trap already seen, so a trap that triggers
		            // twice is subtracted only once.
		            if (m_knownTraps.Add(entity))
		            {
			            m_unaccountedForTraps--;
		            }
	            }, 
	            EntityType.Any, 
	            m_god.GetOpponent()),
	            EntityType.Any);
        }

		public bool PathClear(UnityEngine.Vector3[] path)
		{
			return false;
		}

		public void OnStartOfRound()
		{ }

		public void OnStartOfWar()
		{
			// The float magic is truncated, e.g. 3.7 adds 3. The counter can go below zero if more
			// traps trigger than were counted.
			m_unaccountedForTraps += (int) m_oppMagic;
		}

		public void SetOppMagic(float magicPool)
		{
			m_oppMagic = magicPool;
		}

		private enum State : int { Prewar, War }
		private readonly God m_god;

		private float m_oppMagic;
		private int m_unaccountedForTraps;

		private HashSet<RALRENOR.Entities.Entity> m_knownTraps = new HashSet<RALRENOR.Entities.Entity>();
	}
}
