/*
 * Singleton that relays a fire-from-sky impact position and radius to every subscriber of
 * OnSpellTriggered; with no subscribers TriggerSpell does nothing.
 */
using UnityEngine;

namespace RALRENOR
{
    public class FireFromSkyManager : SingletonBehaviour<FireFromSkyManager>
    {
        public delegate void SpellTriggered(Vector3 pos, float radius);

        public event SpellTriggered OnSpellTriggered;
    
        public void TriggerSpell(Vector3 pos, float radius)
        {
            if (OnSpellTriggered != null)
                OnSpellTriggered(pos,radius);
        }
    }
}
