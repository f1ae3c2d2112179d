/*
 * Posts a start ambience event, subscribes to FireFromSkyManager's spell event, and forwards each
 * spell's position and radius to every listed pig. After a spell, the stop event posts only when
 * no pig is left that is neither turning toward the blast nor a demon. An empty PigList also
 * counts as that case.
 */
using System.Collections.Generic;
using RALRENOR;
using UnityEngine;

public class AmbientPigListener : MonoBehaviour, ISpellListener
{
    public List<AmbientPig> PigList;
    public string PigAmbWwiseEventStart;
    public string PigAmbWwiseEventStop;

    public void Start()
    {
        if (!PigAmbWwiseEventStart.IsNullOrEmpty())
        {
            AkSoundEngine.PostEvent(PigAmbWwiseEventStart, gameObject);
        }

        SingletonBehaviour<FireFromSkyManager>.Instance.OnSpellTriggered += SpellTriggered;
    }

    public void SpellTriggered(Vector3 pos, float radius)
    {
        bool bNotPigatized = false;
        for (int i = 0; i < PigList.Count; i++)
        {
            PigList[i].FaceDestiny(pos, radius);
            if(PigList[i].CurrentBehaviour != AmbientPig.PigBehaviour.FacingDestiny && PigList[i].IsDemon == false)
            {
                bNotPigatized = true;
            }
        }

        if (!bNotPigatized && !PigAmbWwiseEventStop.IsNullOrEmpty())
        {     
            AkSoundEngine.PostEvent(PigAmbWwiseEventStop, gameObject);
        }
    }

    public void OnDestroy()
    {
        if (!PigAmbWwiseEventStop.IsNullOrEmpty())
        {
            AkSoundEngine.PostEvent(PigAmbWwiseEventStop, gameObject);
        }

        // Unsubscribes so the singleton stops calling into a destroyed listener.
        SingletonBehaviour<FireFromSkyManager>.Instance.OnSpellTriggered -= SpellTriggered;
    }
}
