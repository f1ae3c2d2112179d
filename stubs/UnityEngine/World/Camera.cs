// Stand-in for the Unity engine's Camera: no image is drawn (Render does nothing), but the camera's values are
// kept and its conversions between world, viewport and screen space use a real pinhole projection from the
// camera's transform, field of view (or orthographic size) and the screen (or target texture) size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public partial class Camera
    {
        private float m_fieldOfView = 60f;
        private float m_nearClipPlane = 0.3f;
        private float m_orthographicSize = 5f;
        private float m_aspect = -1f;
        private CameraClearFlags m_clearFlags = CameraClearFlags.Skybox;
        private Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        private Rect m_rect = new Rect(0f, 0f, 1f, 1f);

        public const string MainCameraTag = "MainCamera";

        // The first enabled camera, on an active GameObject, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera != null && camera.isActiveAndEnabled && camera.gameObject.CompareTag(MainCameraTag))
                        return camera;
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return m_fieldOfView; }
            set { m_fieldOfView = Mathf.Clamp(value, 1e-5f, 179f); }
        }

        public float nearClipPlane
        {
            get { return m_nearClipPlane; }
            set { m_nearClipPlane = value; }
        }

        public bool orthographic { get; set; }

        public bool allowMSAA { get; set; } = true;

        public float orthographicSize
        {
            get { return m_orthographicSize; }
            set { m_orthographicSize = value; }
        }

        // Width over height: set explicitly, or taken from the pixel size until ResetAspect.
        public float aspect
        {
            get
            {
                if (m_aspect > 0f)
                    return m_aspect;
                float h = pixelHeight;
                return h > 0f ? pixelWidth / h : 1f;
            }
            set { m_aspect = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_clearFlags; }
            set { m_clearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = value; }
        }

        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth;
                float h = TargetHeight;
                return new Rect(m_rect.x * w, m_rect.y * h, m_rect.width * w, m_rect.height * h);
            }
            set
            {
                float w = TargetWidth;
                float h = TargetHeight;
                if (w > 0f && h > 0f)
                    m_rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth
        {
            get { return (int)Mathf.Round(m_rect.width * TargetWidth); }
        }

        public int pixelHeight
        {
            get { return (int)Mathf.Round(m_rect.height * TargetHeight); }
        }

        public void Render()
        {
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float vx = r.width != 0f ? (position.x - r.x) / r.width : 0f;
            float vy = r.height != 0f ? (position.y - r.y) / r.height : 0f;
            return new Vector3(vx, vy, position.z);
        }

        // A ray from the near plane through the viewport point (perspective: from the camera's eye outwards).
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_nearClipPlane));
            Vector3 direction;
            if (orthographic)
                direction = transform.forward;
            else
                direction = (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Half the height of the view at distance z in front of the camera.
        private float HalfHeightAt(float z)
        {
            if (orthographic)
                return m_orthographicSize;
            return Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        }

        private float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : WorldScreen.Width; }
        }

        private float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : WorldScreen.Height; }
        }
    }

    // The screen size used by cameras.
    internal static class WorldScreen
    {
        public static int Width
        {
            get { return Screen.width; }
        }

        public static int Height
        {
            get { return Screen.height; }
        }
    }
}
