/*
 * Defines a ring-shaped spawn volume: random points lie between MinRadius and MaxRadius of the
 * transform in the XZ plane, at a height up to Height above it. The editor gizmo draws the inner
 * and outer cylinders.
 */
using UnityEngine;

public class AmbientDonutVolume : AmbientVolume
{
    public float MinRadius;
    public float MaxRadius;
    public float Height;

    /// <summary>
    /// Overridden with an empty body, so the base volume's per-frame logic doesn't run for this
    /// shape.
    /// </summary>
    protected override void Update()
    {

    }

    public override Vector3 GetRandomPointInsideVolume()
    {
        // The height is drawn uniformly from the base up to base plus Height.
        float minY = UnityEngine.Random.Range(transform.position.y, transform.position.y + Height);
        float dist = UnityEngine.Random.Range(MinRadius, MaxRadius);
        // The angle is a whole number, 0 to 359, fed to Cos and Sin to place the point at distance
        // dist from the centre.
        float angle = UnityEngine.Random.Range(0, 360);
        float randDirY;
        float randDirX = 0;
        float rangeResults = UnityEngine.Mathf.Cos(angle);
        randDirY = dist * UnityEngine.Mathf.Sin(angle);
        randDirX = dist * rangeResults;
        // The offsets are relative to the centre; X pairs with cosine and Z with sine.
        randDirX = randDirX + transform.position.x;
        randDirY = randDirY + transform.position.z;


        return new Vector3(randDirX, minY, randDirY);
    }

    protected override void OnDrawGizmosSelected()
    {
        if (DrawDebug)
        {
            DebugExtension.DrawCylinder(transform.position, new Vector3(transform.position.x, transform.position.y + Height, transform.position.z), Color.blue, MinRadius);
            DebugExtension.DrawCylinder(transform.position, new Vector3(transform.position.x, transform.position.y + Height, transform.position.z), Color.cyan, MaxRadius);
        }
    }
}
