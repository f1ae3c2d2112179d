/*
 * God variant that sets its faction to Undead on Start and is always treated as a non-local
 * player; OnEnterRoom sets m_needsInitializing again.
 */
using UnityEngine;

namespace RALRENOR
{
    public class ViewerGod : God
    {
		public virtual void Start()
		{
			Faction = Faction.Undead;
		}

	    public void OnDisable()
	    {
	    }

	    protected override bool _isNonLocalPlayer()
	    {
			return true;
	    }

		public void OnEnterRoom()
		{
			m_needsInitializing = true;
		}
    }
}
