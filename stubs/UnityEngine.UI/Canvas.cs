// Stand-in for Unity's UI canvas types: Canvas, CanvasGroup, CanvasRenderer and RenderMode (UnityEngine) and
// CanvasScaler (UnityEngine.UI). Nothing is drawn; the settings are kept and read back, and a CanvasGroup's
// interactable/blocksRaycasts/alpha are honoured by the selectables and raycasters below it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas
    {
        [SerializeField]
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField]
        private Camera m_Camera;
        [SerializeField]
        private float m_PlaneDistance = 100f;
        [SerializeField]
        private int m_SortingOrder;
        [SerializeField]
        private int m_SortingLayerID;
        [SerializeField]
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float planeDistance
        {
            get { return m_PlaneDistance; }
            set { m_PlaneDistance = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public int sortingLayerID
        {
            get { return m_SortingLayerID; }
            set { m_SortingLayerID = value; }
        }

        public int renderOrder
        {
            // renderOrder here simply returns sortingOrder. In Unity it is the order in which the
            // engine emits the canvas, which the engine works out itself, so
            // GraphicRaycaster.renderOrderPriority follows sortingOrder only in this stub.
            get { return m_SortingOrder; }
        }

        public bool isRootCanvas
        {
            get
            {
                Transform p = transform.parent;
                return p == null || p.GetComponentInParent<Canvas>() == null;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Transform p = transform.parent;
                while (p != null)
                {
                    Canvas c = p.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                    p = p.parent;
                }
                return root;
            }
        }

        // A root screen-space canvas covers the screen, as Unity lays it out: an overlay canvas in screen
        // pixels centred on the screen, a camera canvas on the camera's view plane at planeDistance.
        internal void ApplyScreenSpaceLayout()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas)
            {
                return;
            }
            float width = Screen.width;
            float height = Screen.height;
            float scale = m_ScaleFactor <= 0f ? 1f : m_ScaleFactor;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width / scale, height / scale);
            if (m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera != null)
            {
                float distance = m_PlaneDistance;
                float worldHeight = m_Camera.orthographic
                    ? 2f * m_Camera.orthographicSize
                    : 2f * distance * Mathf.Tan(0.5f * m_Camera.fieldOfView * Mathf.Deg2Rad);
                float unit = height > 0f ? worldHeight / height : 1f;
                rt.position = m_Camera.transform.position + m_Camera.transform.forward * distance;
                rt.rotation = m_Camera.transform.rotation;
                rt.localScale = new Vector3(unit * scale, unit * scale, unit * scale);
            }
            else
            {
                rt.position = new Vector3(width * 0.5f, height * 0.5f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(scale, scale, scale);
            }
        }
    }

    public partial class CanvasGroup
    {
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private bool m_BlocksRaycasts = true;
        [SerializeField]
        private bool m_IgnoreParentGroups;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // Walks the enabled groups from t upward, as Unity combines them (stopping at ignoreParentGroups).
        internal static bool AllowsInteraction(Transform t)
        {
            while (t != null)
            {
                CanvasGroup[] groups = t.GetComponents<CanvasGroup>();
                bool stop = false;
                for (int i = 0; i < groups.Length; ++i)
                {
                    if (!groups[i].enabled)
                    {
                        continue;
                    }
                    if (!groups[i].m_Interactable)
                    {
                        return false;
                    }
                    if (groups[i].m_IgnoreParentGroups)
                    {
                        stop = true;
                    }
                }
                if (stop)
                {
                    return true;
                }
                t = t.parent;
            }
            return true;
        }

        internal static bool AllowsRaycasts(Transform t)
        {
            while (t != null)
            {
                CanvasGroup[] groups = t.GetComponents<CanvasGroup>();
                bool stop = false;
                for (int i = 0; i < groups.Length; ++i)
                {
                    if (!groups[i].enabled)
                    {
                        continue;
                    }
                    if (!groups[i].m_BlocksRaycasts)
                    {
                        return false;
                    }
                    if (groups[i].m_IgnoreParentGroups)
                    {
                        stop = true;
                    }
                }
                if (stop)
                {
                    return true;
                }
                t = t.parent;
            }
            return true;
        }
    }

    public partial class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;

        public bool cull { get; set; }

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }

        /// <summary>
        /// Clear does nothing here. In Unity it removes the renderer's cached vertices.
        /// </summary>
        public void Clear()
        {
        }
    }
}

namespace UnityEngine.UI
{
}
