using UnityEngine;

/// <summary>
/// A flocking ambient creature (fish, eels, rays, ghosts) in an ambient volume. It wanders between waypoints of
/// its volume like any ambient entity, and while its flock (AllBoids) and settings (BoidData) are set it steers
/// by the boid rules: keep apart from close flockmates, match the heading of the flockmates that lead it (lower
/// Priority), move toward the flock's centre, and turn back when it leaves its volume.
/// </summary>
public class AmbientBoid : AmbientEntity
{
    public AmbientBoidData BoidData;
    /// <summary>Order in the flock: a boid follows the heading of those with a lower priority.</summary>
    public int Priority;
    public AmbientFlock AllBoids;

    protected Animator m_anim;

    protected virtual void Awake()
    {
        m_anim = GetComponentInChildren<Animator>();
        if (AmbientMovement == null)
        {
            AmbientMovement = GetComponent<AmbientMovement>();
        }
    }

    protected virtual void Update()
    {
        // Until movement, settings and flock are all set, the boid skips flocking and keeps to its
        // plain waypoint wandering.
        if (AmbientMovement == null || BoidData == null || AllBoids == null || AllBoids.TotalFlock == null)
        {
            return;
        }

        Vector3 pos = transform.position;
        Vector3 separation = Vector3.zero;
        Vector3 alignment = Vector3.zero;
        Vector3 centre = Vector3.zero;
        int neighbours = 0;

        for (int i = 0; i < AllBoids.TotalFlock.Count; i++)
        {
            AmbientBoid other = AllBoids.TotalFlock[i];
            if (other == null || other == this)
            {
                continue;
            }

            Vector3 toOther = other.transform.position - pos;
            float distance = toOther.magnitude;
            if (distance > BoidData.NeighbourRadius)
            {
                continue;
            }

            neighbours++;
            centre += other.transform.position;
            // Only a strictly lower Priority leads, so boids of equal priority never align with
            // each other.
            if (other.Priority < Priority)
            {
                alignment += other.transform.forward;
            }
            // The lower bound keeps exactly overlapping boids from dividing by zero. The push
            // grows as they close: at SeparationDistance 0.4 and distance 0.1 it is (0.4 - 0.1) /
            // 0.4 = 0.75 of a unit vector.
            if (distance > 0.0001f && distance < BoidData.SeparationDistance)
            {
                separation -= toOther / distance * ((BoidData.SeparationDistance - distance) / BoidData.SeparationDistance);
            }
        }

        Vector3 heading = (AmbientMovement.GetEndPoint() - pos).normalized * BoidData.WaypointWeight;
        heading += separation * BoidData.SeparationWeight;
        // With no leaders in range the alignment stays zero, and its normalized form adds nothing.
        heading += alignment.normalized * BoidData.AlignmentWeight;
        if (neighbours > 0)
        {
            heading += (centre / neighbours - pos).normalized * BoidData.CohesionWeight;
        }
        if (MainAmbientVolume != null && !MainAmbientVolume.IsPointWithinBounds(pos))
        {
            heading += MainAmbientVolume.GetVectorToCenter(pos).normalized * BoidData.ContainmentWeight;
        }

        // A near-zero heading is dropped, so the movement keeps its last heading.
        if (heading.sqrMagnitude > 0.000001f)
        {
            AmbientMovement.SetHeading(heading);
        }
    }
}
