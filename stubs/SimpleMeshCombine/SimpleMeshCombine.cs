// Stand-in for Simple Mesh Combine (Unluck Software): combines the meshes under an object into one. No mesh
// data is merged here: CombineMeshes creates the combined GameObject (a child named "… Combined") and
// records the source objects, whose renderers it then disables; EnableRenderers switches them back.
using System.Collections.Generic;
using UnityEngine;

public class SimpleMeshCombine : MonoBehaviour
{
    public GameObject combined;
    public GameObject[] combinedGameOjects;

    public void CombineMeshes()
    {
        List<GameObject> sources = new List<GameObject>();
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            GameObject source = renderers[i].gameObject;
            if (combined != null && source.transform.IsChildOf(combined.transform))
            {
                continue;
            }
            if (!sources.Contains(source))
            {
                sources.Add(source);
            }
        }
        combinedGameOjects = sources.ToArray();

        // Unlike the asset, no MeshFilter or MeshRenderer is added, so nothing replaces the
        // disabled sources on screen.
        combined = new GameObject(name + " Combined");
        combined.transform.SetParent(transform);
        combined.transform.localPosition = Vector3.zero;
        combined.transform.localRotation = Quaternion.identity;
        combined.transform.localScale = Vector3.one;

        EnableRenderers(false);
    }

    public void EnableRenderers(bool e)
    {
        if (combinedGameOjects == null)
        {
            return;
        }
        for (int i = 0; i < combinedGameOjects.Length; i++)
        {
            if (combinedGameOjects[i] == null)
            {
                continue;
            }
            Renderer renderer = combinedGameOjects[i].GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.enabled = e;
            }
        }
    }
}
