/*
 * Base for ambient creatures that roam between linked volumes. When both a movement and a volume
 * are set, Start gives the movement a first waypoint and a point-reached callback. Each reached
 * point asks _getNewPoint for a random point, which may move the entity into the neighbouring
 * volume.
 */
using System;
using UnityEngine;

public class AmbientEntity : MonoBehaviour
{
    public AmbientVolume MainAmbientVolume;
    public AmbientMovement AmbientMovement;

    // Use this for initialization
    protected virtual void Start()
    {
        // Without both references, the entity gets no waypoint and no callback, so it never roams.
        if (AmbientMovement != null && MainAmbientVolume != null)
        {
            AmbientMovement.SetWayPoint(_getNewPoint());
            AmbientMovement.RegisterPointReachedHandler(_pointReachedHandler);
        }
    }

    protected Vector3 _getNewPoint()
    {
        AmbientVolume randVol = MainAmbientVolume;
        // Volume hopping happens only if at least one neighbour exists; otherwise the current
        // volume is sampled again.
        if (MainAmbientVolume.Next != null || MainAmbientVolume.Prev != null)
        {
            // The integer range gives 1 to 99, so the hop chance is 49 in 99. Example: with Next
            // null and Prev set, a first roll of 70 keeps the current volume, and a second roll of
            // 80 picks Prev.
            if (UnityEngine.Random.Range(1, 100) > 50.0f)
            {
                randVol = MainAmbientVolume.Next != null ? MainAmbientVolume.Next : MainAmbientVolume;

                if (UnityEngine.Random.Range(1, 100) > 50.0f && MainAmbientVolume.Prev != null)
                {
                    randVol = MainAmbientVolume.Prev;
                }
            }

            // The chosen volume is kept, so later points come from wherever the entity last moved.
            MainAmbientVolume = randVol;
        }

        return MainAmbientVolume.GetRandomPointInsideVolume();
    }

    protected virtual void _pointReachedHandler()
    {
        this.AmbientMovement.SetWayPoint(_getNewPoint());
    }
}
