// Stand-in for Unity's RectTransform and RectTransformUtility (UI layout space): anchors, pivot, size and
// anchored position are kept and computed from one another as Unity documents (the rect follows the parent
// RectTransform's rect and the anchors); corners are taken through the Transform's world matrix.
using System;

namespace UnityEngine
{
    public partial class RectTransform
    {
        [SerializeField]
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        // The parent's rect, or an empty rect at the origin for a root.
        private Rect ParentRect
        {
            get
            {
                RectTransform parentRect = parent as RectTransform;
                if (parentRect == null)
                {
                    return new Rect(0f, 0f, 0f, 0f);
                }
                return parentRect.rect;
            }
        }

        // localPosition.xy = anchoredPosition + AnchorReference
        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(p.x + ax * p.width, p.y + ay * p.height);
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_AnchorMin = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_AnchorMax = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set
            {
                Vector2 anchored = anchoredPosition;
                m_Pivot = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        /// <summary>
        /// This stub stores localPosition and derives anchoredPosition from it and the parent's
        /// rect, so when a parent's rect changes, the child keeps its local position and its
        /// anchoredPosition shifts; Unity instead keeps the anchored position and moves the child
        /// with its anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference;
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, local.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 anchored = anchoredPosition;
                return new Vector3(anchored.x, anchored.y, localPosition.z);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, value.z);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 anchored = anchoredPosition;
                return new Vector2(anchored.x - m_SizeDelta.x * m_Pivot.x, anchored.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 current = offsetMin;
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                Vector2 anchored = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - offset.x, m_SizeDelta.y - offset.y);
                anchoredPosition = new Vector2(anchored.x + offset.x * (1f - m_Pivot.x), anchored.y + offset.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 anchored = anchoredPosition;
                return new Vector2(anchored.x + m_SizeDelta.x * (1f - m_Pivot.x), anchored.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 current = offsetMax;
                Vector2 offset = new Vector2(value.x - current.x, value.y - current.y);
                Vector2 anchored = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + offset.x, m_SizeDelta.y + offset.y);
                anchoredPosition = new Vector2(anchored.x + offset.x * m_Pivot.x, anchored.y + offset.y * m_Pivot.y);
            }
        }

        // The rect in this transform's local space, relative to the pivot.
        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float width = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float height = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null)
            {
                return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            }
            Vector3 origin = new Vector3(screenPos.x, screenPos.y, -100f);
            return new Ray(origin, Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null)
            {
                return false;
            }
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            Vector3 origin = rect.position;
            float denominator = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(origin - ray.origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            worldPoint = ray.origin + ray.direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 localPoint;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint))
            {
                return false;
            }
            return rect.rect.Contains(localPoint);
        }
    }
}
