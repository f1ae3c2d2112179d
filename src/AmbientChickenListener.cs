/*
 * Starts the chicken ambience sound and subscribes to the FireFromSkyManager spell event. On each
 * spell, it asks every listed chicken to react, then stops the ambience once no chicken is left in
 * a normal behaviour. On destroy, it stops the sound and unsubscribes, if the manager still
 * exists.
 */
using UnityEngine;
using System.Collections.Generic;
using RALRENOR;


public class AmbientChickenListener : MonoBehaviour, ISpellListener
{

    public List<AmbientChicken> ChickenList;

    public string ChickenAmbWwiseEventStart;
    public string ChickenAmbWwiseEventStop;

    public void Start()
    {
        AkSoundEngine.PostEvent(ChickenAmbWwiseEventStart, gameObject);
        SingletonBehaviour<FireFromSkyManager>.Instance.OnSpellTriggered += SpellTriggered;
    }
    
    public void SpellTriggered(Vector3 pos, float radius)
    {
        // Despite its name, the flag becomes true if any chicken is still in a normal state; the
        // stop event is posted only when every chicken is facing a blast or roasted, including
        // when the list is empty.
        bool all_faced = false;
        for (int i = 0; i < ChickenList.Count; i++)
        {
            ChickenList[i].FaceDestiny(pos, radius);
            if(ChickenList[i].CurrentBehaviour != AmbientChicken.ChickenBehaviour.FacingDestiny && ChickenList[i].CurrentBehaviour != AmbientChicken.ChickenBehaviour.Roasted)
            {
                all_faced = true;
            }
        }

        if(!all_faced)
            AkSoundEngine.PostEvent(ChickenAmbWwiseEventStop, gameObject);
    }

    public void OnDestroy()
    {
        AkSoundEngine.PostEvent(ChickenAmbWwiseEventStop, gameObject);
        // The manager may already be destroyed during teardown, so it is checked before
        // unsubscribing.
        if ((UnityEngine.Object)SingletonBehaviour<FireFromSkyManager>.Instance != (UnityEngine.Object)null)
        {
            SingletonBehaviour<FireFromSkyManager>.Instance.OnSpellTriggered -= SpellTriggered;
        }
    }
}
