/*
 * Activates each gib in GibList, gives it an explosion impulse centred yOffset above this object,
 * and schedules this object's destruction after the longest gib timeout.
 */
using System.Collections.Generic;
using UnityEngine;

public class GibExploder : MonoBehaviour
{
    public List<Gib> GibList;
    public float yOffset;
    public float Radius = 1f;
    public float explosionForce = 7f;
    public float explosionUpwardForce = 7f;

    private void Awake()
    {
        // Holds the largest ObjectTimeout seen so far. If the list is null, empty or all null, it
        // stays 0, so the object is destroyed at the end of the frame.
        float timeForDestruction = 0;

        if (GibList != null && GibList.Count > 0)
        {
            for (int i = 0; i < GibList.Count; ++i)
            {
                Gib Gobject = GibList[i];

                if(Gobject != null)
                {
                    Gobject.gameObject.SetActive(true);

                    // VelocityChange ignores mass, so gibs of any mass get the same speed change.
                    // Only the first Rigidbody found on the gib or its children is pushed.
                    Gobject.GetComponentInChildren<Rigidbody>().AddExplosionForce(explosionForce, gameObject.transform.position + new Vector3(0, yOffset, 0),
                        Radius, explosionUpwardForce, ForceMode.VelocityChange);

                    if (Gobject.ObjectTimeout > timeForDestruction)
                    {
                        timeForDestruction = Gobject.ObjectTimeout;
                    }

                }
            }
        }
        Destroy(gameObject, timeForDestruction);
    }
}
