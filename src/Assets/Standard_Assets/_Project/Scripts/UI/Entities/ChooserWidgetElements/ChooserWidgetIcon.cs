/*
 * Caches the MeshRenderer's material on Awake. Reading Renderer.material gives this icon its own
 * instance, so changes to it do not affect other icons.
 */
using UnityEngine;

namespace RALRENOR
{
    public class ChooserWidgetIcon : MonoBehaviour
        {
            private Material m_material;
            public Material GetMaterial
            {
                get { return m_material; }
            }
    
            private void Awake()
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    m_material = meshRenderer.material;
                }
            }
        }
}
