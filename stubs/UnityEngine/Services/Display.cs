// Stand-in for UnityEngine.Screen, Resolution, Cursor and QualitySettings: no display here; the values set are
// kept and read back (1920x1080 full screen until changed).
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int refreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        public override string ToString()
        {
            return string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate);
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public static class Screen
    {
        /// <summary>
        /// Every listed resolution reports this fixed rate, whereas Unity reports each mode's own
        /// rate from the monitor.
        /// </summary>
        private const int k_RefreshRate = 60;

        private static readonly int[,] s_sizes =
        {
            { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 }, { 2560, 1440 }, { 3840, 2160 },
        };

        private static int s_width = 1920;
        private static int s_height = 1080;
        private static FullScreenMode s_mode = FullScreenMode.FullScreenWindow;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static bool fullScreen
        {
            get { return s_mode != FullScreenMode.Windowed; }
            set { s_mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        /// <summary>The resolutions of the (imagined) monitor, smallest first, as Unity lists them.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                var list = new Resolution[s_sizes.GetLength(0)];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = new Resolution { width = s_sizes[i, 0], height = s_sizes[i, 1], refreshRate = k_RefreshRate };
                }
                return list;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // The new size applies at once, so width and height read it back in the same frame,
            // whereas Unity switches resolution only when the current frame ends.
            s_width = width;
            s_height = height;
            s_mode = fullscreenMode;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public static class Cursor
    {
        /// <summary>
        /// Setting Locked here moves nothing and leaves visible as it was, whereas in Unity a
        /// locked cursor is centred and hidden whatever visible says.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        public static bool visible { get; set; } = true;

        /// <summary>Not Unity's: the texture, hotspot and mode last set (nothing is drawn).</summary>
        public static Texture2D texture { get; private set; }

        public static Vector2 hotspot { get; private set; }

        public static CursorMode mode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
            mode = cursorMode;
        }
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2,
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3,
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1,
    }

    public enum ShadowmaskMode
    {
        Shadowmask = 0,
        DistanceShadowmask = 1,
    }

    public static class QualitySettings
    {
        /// <summary>
        /// These start at fixed values and are only stored, whereas Unity takes them from the
        /// active quality level and setting them changes rendering.
        /// </summary>
        public static int masterTextureLimit { get; set; }

        public static int antiAliasing { get; set; } = 2;

        public static int vSyncCount { get; set; } = 1;

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static int shadowCascades { get; set; } = 4;

        public static float shadowDistance { get; set; } = 150f;

        public static ShadowmaskMode shadowmaskMode { get; set; } = ShadowmaskMode.DistanceShadowmask;

        public static float shadowNearPlaneOffset { get; set; } = 3f;

        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.VeryHigh;
    }
}
