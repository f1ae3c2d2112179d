using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// A ring drawn on the ground: a tower's attack range in tactical view, a tower's footprint, and the placement
    /// cursor's range (trap, invalid placement). The ring's renderers carry a shader with an outer and inner radius
    /// and a colour per mode; the object is scaled to the outer diameter.
    /// </summary>
    public class RadiusIndicator : MonoBehaviour
    {
        public Renderer[] Renderers;
        public Color NormalColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        public Color InvalidColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);
        public Color TrapColor = new Color(1.0f, 0.5f, 0.0f, 0.5f);
        public Color ValidTargetColor = new Color(0.0f, 1.0f, 0.0f, 0.5f);
        /// <summary>When set, an invalid placement is drawn as a normal one (a tower's own indicator).</summary>
        public bool IgnoreInvalidMode;

        private const string OuterRadiusProperty = "_OuterRadius";
        private const string InnerRadiusProperty = "_InnerRadius";
        private const string ColorProperty = "_Color";

        private float m_maxRadius;
        private float m_minRadius;
        private bool m_invalid;
        private bool m_trap;
        private bool m_validTarget;
        private float m_verticalOffset;
        private Vector3 m_baseLocalPosition;
        private bool m_hasBasePosition;

        public void Awake()
        {
            if (Renderers == null || Renderers.Length == 0)
            {
                Renderers = GetComponentsInChildren<Renderer>(true);
            }
        }

        /// <summary>
        /// Makes the indicator's renderers share one material copy per key (e.g. per tower type), so setting the
        /// radius on one indicator does not change the material of the prefab.
        /// </summary>
        public void CacheMaterial(string key)
        {
            SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(Renderers, key);
        }

        /// <summary>Raises the ring above the object it hangs from, e.g. to a tower's firing height.</summary>
        public void SetVerticalOffset(float offset)
        {
            if (!m_hasBasePosition)
            {
                m_baseLocalPosition = transform.localPosition;
                m_hasBasePosition = true;
            }
            m_verticalOffset = offset;
            transform.localPosition = m_baseLocalPosition;
            transform.position += Vector3.up * m_verticalOffset;
        }

        public void SetRadius(float radius)
        {
            SetRadius(radius, 0.0f, false, false, false);
        }

        public void SetRadius(float maxRadius, float minRadius)
        {
            SetRadius(maxRadius, minRadius, false, false, false);
        }

        /// <summary>
        /// Sets the ring between <paramref name="minRadius"/> and <paramref name="maxRadius"/> (a max of 0 draws a disc
        /// of the min radius, a footprint) and its mode: an invalid placement, a trap's trigger area, or the mark of a
        /// valid target.
        /// </summary>
        public void SetRadius(float maxRadius, float minRadius, bool invalid, bool trap, bool validTarget)
        {
            m_maxRadius = Mathf.Max(0.0f, maxRadius);
            m_minRadius = Mathf.Max(0.0f, minRadius);
            m_invalid = invalid && !IgnoreInvalidMode;
            m_trap = trap;
            m_validTarget = validTarget;
            _apply();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private Color _currentColor()
        {
            if (m_invalid)
            {
                return InvalidColor;
            }
            if (m_validTarget)
            {
                return ValidTargetColor;
            }
            if (m_trap)
            {
                return TrapColor;
            }
            return NormalColor;
        }

        private void _apply()
        {
            float outer = Mathf.Max(m_maxRadius, m_minRadius);
            float inner = m_maxRadius > 0.0f ? Mathf.Min(m_minRadius, m_maxRadius) : 0.0f;
            float diameter = outer * 2.0f;
            transform.localScale = new Vector3(diameter, diameter, diameter);

            float innerFraction = outer > 0.0f ? inner / outer : 0.0f;
            Color color = _currentColor();
            if (Renderers == null)
            {
                return;
            }
            for (int i = 0; i < Renderers.Length; i++)
            {
                Renderer r = Renderers[i];
                if (r == null)
                {
                    continue;
                }
                Material[] materials = r.sharedMaterials;
                for (int j = 0; j < materials.Length; j++)
                {
                    if (materials[j] != null)
                    {
                        materials[j].SetFloat(OuterRadiusProperty, 1.0f);
                        materials[j].SetFloat(InnerRadiusProperty, innerFraction);
                        materials[j].SetColor(ColorProperty, color);
                    }
                }
            }
        }
    }
}
