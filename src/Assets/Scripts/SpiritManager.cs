/*
 * Holds the scene references that spirits use: the tower base and ceiling bounding their height,
 * radius limits around the tower, and a marker object. Each frame it points the main camera at the
 * spirit, and on request it hands out random waypoints in a ring around the tower.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpiritManager : MonoBehaviour
{
    public List<Transform> path;
    public Transform WitchesTower;
    public Transform WitchesTowerCeiling;
    public Transform Spirit;
    public float MinRadius;
    public float MaxRadius;
    public GameObject WaypoinyVisualization;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Requires a camera tagged MainCamera; Camera.main is null without one.
        Camera.main.transform.LookAt(Spirit);
    }

    public Vector3 GetRandomWaypoint()
    {
        // Height is drawn between the tower base and the ceiling, and the ring is centred on the
        // tower's x and z.
        float height = Random.Range(WitchesTower.transform.position.y, WitchesTowerCeiling.transform.position.y);
        float radius = Random.Range(MinRadius,MaxRadius);
        // The integer overload of Random.Range gives a whole number from 0 to 359, which Mathf.Cos
        // and Mathf.Sin then read as radians.
        float angle = Random.Range(0, 360);
        float x = radius * Mathf.Cos(angle);
        float z = radius * Mathf.Sin(angle);
        x += WitchesTower.transform.position.x;
        z += WitchesTower.transform.position.z;

        Vector3 waypoint = new Vector3(x, height, z);
        // The marker is moved to each new waypoint, so it shows the most recently issued one.
        WaypoinyVisualization.transform.position = waypoint;

        return waypoint;
    }
}
