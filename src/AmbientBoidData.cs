using System;

/// <summary>
/// The flocking settings an AmbientFlock hands to its boids: how far a boid sees its flockmates and how strongly
/// it keeps its distance, matches their heading, joins them, follows its waypoint and stays in its volume.
/// </summary>
[Serializable]
public class AmbientBoidData
{
    public float NeighbourRadius = 1.5f;
    /// <summary>
    /// Only flockmates within NeighbourRadius reach the separation test, so a larger
    /// SeparationDistance pushes no further than NeighbourRadius.
    /// </summary>
    public float SeparationDistance = 0.4f;

    public float SeparationWeight = 1.5f;
    public float AlignmentWeight = 1.0f;
    public float CohesionWeight = 0.5f;
    public float WaypointWeight = 1.0f;
    public float ContainmentWeight = 2.0f;
}
