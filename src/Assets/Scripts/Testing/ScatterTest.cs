/*
 * Flipping test in the inspector, either way, instantiates the Scatter prefab under this object.
 * It then adds plane as a collision surface to the prefab's scatter mesh, rescatters, and
 * unparents the result.
 */
using UnityEngine;

public class ScatterTest : MonoBehaviour
{
    public bool test;
    private bool oldTest;

    public GameObject Scatter;
    public Collider plane;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Compares with the last value seen, so each change of the flag, on or off, spawns one
        // copy.
        if(test != oldTest)
        {
            oldTest = test;
            ScatterStuff();
        }
    }

    void ScatterStuff()
    {
        GameObject go = Instantiate<GameObject>(Scatter, this.transform);
        MegaScatterMesh scatter = go.GetComponentInChildren<MegaScatterMesh>();
        MegaScatterCollisionObj col = new MegaScatterCollisionObj();
        col.collider = plane;
        scatter.surfaces.Add(col);
        scatter.ReScatter();
        // Setting parent to null keeps the world pose, so the copy stays where it spawned relative
        // to this object.
        go.transform.parent = null;
    }
}
