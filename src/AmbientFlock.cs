/*
 * Spawns TotalFlockNumber boids at Start. Each is a random prefab from BoidPrefabs, placed at a
 * random point in FlockVolume and scaled evenly between MinScaleRange and MaxScaleRange. Each is
 * then wired to the shared volume, boid data and this flock. Awake creates TotalFlock before Start
 * fills it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmbientFlock : MonoBehaviour
{
    public List<AmbientBoid> BoidPrefabs;
    public List<AmbientBoid> TotalFlock;
    public int TotalFlockNumber = 1;
    public AmbientVolume FlockVolume;
    public AmbientBoidData BoidData;

    public float MinScaleRange = 1f;
    public float MaxScaleRange = 1f;

    private void Awake()
    {
        TotalFlock = new List<AmbientBoid>();
    }

    private void Start()
    {
        for (int i = 0; i < TotalFlockNumber; ++i)
        {
            Vector3 randomPos = FlockVolume.GetRandomPointInsideVolume();

            // Integer overload with an exclusive upper bound, so any prefab index from 0 to
            // Count-1 can be picked.
            var rand = Random.Range(0, BoidPrefabs.Count);

            AmbientBoid boid = Instantiate(BoidPrefabs[rand], randomPos, Quaternion.identity, this.transform);

            float scaleRange = Random.Range(MinScaleRange, MaxScaleRange);
            boid.transform.localScale = new Vector3(scaleRange, scaleRange, scaleRange);

            boid.AmbientMovement = boid.GetComponent<AmbientMovement>();
            boid.MainAmbientVolume = FlockVolume;
            boid.BoidData = BoidData;

            boid.Priority = i;

            boid.AllBoids = this;
            TotalFlock.Add(boid);
        }
    }


}
