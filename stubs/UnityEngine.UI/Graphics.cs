// Stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image, RawImage, Text,
// Mask, Shadow and Outline. Nothing is drawn; colours, sprites, textures, fill and text are kept and read
// back; cross-fades take effect at once on the CanvasRenderer; dirty-marking is a no-op.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Graphic
    {
        [SerializeField]
        protected Material m_Material;
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private bool m_RaycastTarget = true;

        private CanvasRenderer m_CanvasRenderer;


        public static Material defaultGraphicMaterial
        {
            // This stub always returns null, so material is null unless one was set. Unity returns
            // its built-in default UI material.
            get { return null; }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                if (rt == null)
                {
                    rt = gameObject.AddComponent<RectTransform>();
                }
                return rt;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                    {
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                    }
                }
                return m_CanvasRenderer;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!(transform is RectTransform))
            {
                gameObject.AddComponent<RectTransform>();
            }
        }

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // This stub only checks that the graphic is active and enabled. Unity's
            // Graphic.Raycast also asks each ICanvasRaycastFilter on the way up to the canvas,
            // such as an Image's alpha hit test, and can refuse the hit.
            return isActiveAndEnabled;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        // Takes effect at once: there is no tween here.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
            {
                return;
            }
            Color current = canvasRenderer.GetColor();
            Color result = targetColor;
            if (!useRGB)
            {
                result = new Color(current.r, current.g, current.b, targetColor.a);
            }
            else if (!useAlpha)
            {
                result = new Color(targetColor.r, targetColor.g, targetColor.b, current.a);
            }
            canvasRenderer.SetColor(result);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public partial class MaskableGraphic
    {
    }

    public partial class Image
    {
        [SerializeField]
        private Sprite m_Sprite;
        [NonSerialized]
        private Sprite m_OverrideSprite;
        [SerializeField]
        private float m_FillAmount = 1f;


        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        // The sprite's size in pixels becomes the rect's size.
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s == null)
            {
                return;
            }
            // The sprite rect is used as it is. Unity divides its width and height by the image's
            // pixelsPerUnit, which is the sprite's pixels per unit over the canvas's reference
            // pixels per unit.
            Rect spriteRect = s.rect;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(spriteRect.width, spriteRect.height);
        }
    }

    public partial class RawImage
    {
        [SerializeField]
        private Texture m_Texture;
        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);


        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        // The texture's size in pixels, times the uv rect, becomes the rect's size.
        public override void SetNativeSize()
        {
            if (m_Texture == null)
            {
                return;
            }
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // Unity rounds each product to the nearest whole number. Here the fractional size is
            // kept.
            rt.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    public partial class Text
    {
        [SerializeField]
        protected string m_Text = string.Empty;
        [SerializeField]
        private int m_FontSize = 14;


        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }
}
