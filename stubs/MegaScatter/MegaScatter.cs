// Stand-in for MegaScatter (Mega-Fiers): scatter components that place copies of objects over surfaces or
// inside a shape. Nothing is placed here: ReScatter counts the requests and keeps the settings; the objects
// already under the scatter object stay as they are.
using System.Collections.Generic;
using UnityEngine;

public class MegaScatterCollisionObj
{
    public Collider collider;
}

public class MegaScatterMesh : MonoBehaviour
{
    public List<MegaScatterCollisionObj> surfaces = new List<MegaScatterCollisionObj>();

    public int ScatterCount { get; private set; }

    public void ReScatter()
    {
        ScatterCount++;
    }
}

public class MegaScatterObject : MonoBehaviour
{
    /// <summary>The shape the objects are scattered in; its scale sets the area.</summary>
    public GameObject shape;
    public int seed;
    public float allowedHeightDifferential = 1f;
    public bool onlyOnNavMesh;

    public int ScatterCount { get; private set; }

    public void ReScatter()
    {
        ScatterCount++;
    }
}
