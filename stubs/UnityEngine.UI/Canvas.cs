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

    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        [SerializeField]
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField]
        private Camera m_Camera;
        [SerializeField]
        private float m_PlaneDistance = 100f;
        [SerializeField]
        private bool m_PixelPerfect;
        [SerializeField]
        private bool m_OverrideSorting;
        [SerializeField]
        private bool m_OverridePixelPerfect;
        [SerializeField]
        private int m_SortingOrder;
        [SerializeField]
        private int m_SortingLayerID;
        [SerializeField]
        private string m_SortingLayerName = "Default";
        [SerializeField]
        private int m_TargetDisplay;
        [SerializeField]
        private float m_ScaleFactor = 1f;
        [SerializeField]
        private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField]
        private AdditionalCanvasShaderChannels m_AdditionalShaderChannels;
        [SerializeField]
        private float m_NormalizedSortingGridSize = 0.1f;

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

        public bool pixelPerfect
        {
            get { return m_PixelPerfect; }
            set { m_PixelPerfect = value; }
        }

        public bool overridePixelPerfect
        {
            get { return m_OverridePixelPerfect; }
            set { m_OverridePixelPerfect = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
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

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value; }
        }

        public int targetDisplay
        {
            get { return m_TargetDisplay; }
            set { m_TargetDisplay = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }

        public float normalizedSortingGridSize
        {
            get { return m_NormalizedSortingGridSize; }
            set { m_NormalizedSortingGridSize = value; }
        }

        public AdditionalCanvasShaderChannels additionalShaderChannels
        {
            get { return m_AdditionalShaderChannels; }
            set { m_AdditionalShaderChannels = value; }
        }

        public int renderOrder
        {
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

        public Rect pixelRect
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt == null ? new Rect(0f, 0f, 0f, 0f) : new Rect(0f, 0f, rt.rect.width, rt.rect.height);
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

        public static void ForceUpdateCanvases()
        {
            WillRenderCanvases handler = willRenderCanvases;
            if (handler != null)
            {
                handler();
            }
        }
    }

    public partial class CanvasGroup
    {
        [SerializeField]
        private float m_Alpha = 1f;
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private bool m_BlocksRaycasts = true;
        [SerializeField]
        private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return m_BlocksRaycasts;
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
        private Material m_Material;
        private Texture m_Texture;
        private bool m_CullTransparentMesh;

        public bool cull { get; set; }
        public bool hasMoved { get { return false; } }
        public int materialCount { get; set; }
        public int absoluteDepth { get { return 0; } }
        public bool cullTransparentMesh
        {
            get { return m_CullTransparentMesh; }
            set { m_CullTransparentMesh = value; }
        }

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

        public float GetAlpha()
        {
            return m_Alpha;
        }

        public float GetInheritedAlpha()
        {
            float result = m_Alpha;
            Transform t = transform;
            while (t != null)
            {
                CanvasGroup[] groups = t.GetComponents<CanvasGroup>();
                bool stop = false;
                for (int i = 0; i < groups.Length; ++i)
                {
                    if (groups[i].enabled)
                    {
                        result *= groups[i].alpha;
                        stop |= groups[i].ignoreParentGroups;
                    }
                }
                if (stop)
                {
                    break;
                }
                t = t.parent;
            }
            return result;
        }

        public void SetMaterial(Material material, int index)
        {
            m_Material = material;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }

        public Material GetMaterial()
        {
            return m_Material;
        }

        public Material GetMaterial(int index)
        {
            return m_Material;
        }

        public void SetTexture(Texture texture)
        {
            m_Texture = texture;
        }

        public void SetMesh(Mesh mesh)
        {
        }

        public void Clear()
        {
        }

        public void DisableRectClipping()
        {
        }

        public void EnableRectClipping(Rect clipRect)
        {
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public enum Unit
        {
            Centimeters = 0,
            Millimeters = 1,
            Inches = 2,
            Points = 3,
            Picas = 4
        }

        [SerializeField]
        private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField]
        private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField]
        private float m_ScaleFactor = 1f;
        [SerializeField]
        private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField]
        private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField]
        private float m_MatchWidthOrHeight;
        [SerializeField]
        private float m_DynamicPixelsPerUnit = 1f;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public float dynamicPixelsPerUnit { get { return m_DynamicPixelsPerUnit; } set { m_DynamicPixelsPerUnit = value; } }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.scaleFactor = m_ScaleFactor;
                }
            }
        }
    }
}
