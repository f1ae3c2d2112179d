/*
 * Swaps scene objects around a navmesh bake. PrepareForBake hides problem objects, shows helpers,
 * re-enables the combiners' source renderers and destroys their combined meshes. CompletedBake
 * reverses each step and recombines. PrepareForBake must run first, since it fills the
 * tagged-object arrays that CompletedBake reads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class NavMeshBakeHelper : MonoBehaviour
{
    public GameObject[] NavMeshHelpers;
    public GameObject[] ProblemObjects;
    public List<SimpleMeshCombine> Combiners;

    GameObject[] m_additionalProblems;
    GameObject[] m_additionalHelpers;

    bool m_toggle;

    private void Awake()
    {
        m_toggle = false;
    }

    /// <summary>
    /// The array must be non-null; every element is toggled.
    /// </summary>
    void EnableObjects(GameObject[] objectsToEnable, bool enabled)
    {
        for (int i = 0; i < objectsToEnable.Length; ++i)
        {
            objectsToEnable[i].SetActive(enabled);
        }
    }

    public void PrepareForBake()
    {
        _gatherTaggedItems();

        EnableObjects(ProblemObjects, false);
        EnableObjects(m_additionalProblems, false);

        EnableObjects(NavMeshHelpers, true);
        EnableObjects(m_additionalHelpers, true);

        for (int i = 0; i < Combiners.Count; ++i)
        {
            Combiners[i].EnableRenderers(true);
            if (Combiners[i].combined != null)
            {
                DestroyImmediate(Combiners[i].combined);
            }
            Combiners[i].combinedGameOjects = null;
        }
    }

    public void CompletedBake()
    {
        EnableObjects(ProblemObjects, true);
        EnableObjects(m_additionalProblems, true);

        EnableObjects(NavMeshHelpers, false);
        EnableObjects(m_additionalHelpers, false);

        for (int i = 0; i < Combiners.Count; ++i)
        {
            Combiners[i].CombineMeshes();
            // Each rebuilt combined object is marked static after CombineMeshes.
            Combiners[i].combined.isStatic = true;
        }
    }

    void _gatherTaggedItems()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so helpers hidden since the last
        // bake are found; both tag lists are rebuilt on each PrepareForBake.
        m_additionalHelpers = Resources.FindObjectsOfTypeAll<GameObject>().Where(foundObj => foundObj.CompareTag("NavMeshHelper")).ToArray();
        m_additionalProblems = Resources.FindObjectsOfTypeAll<GameObject>().Where(foundObj => foundObj.CompareTag("NavMeshProblem")).ToArray();
    }

    
}
