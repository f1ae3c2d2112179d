// Stand-in for UnityEngine.XR and the older UnityEngine.VR names: no headset here. XR is off, no device is
// present, and the values the game sets (eyeTextureResolutionScale…) are kept and read back.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        private static float s_eyeTextureResolutionScale = 1f;

        /// <summary>No XR device is loaded, so XR stays off (as Unity does when it has no device to enable).</summary>
        public static bool enabled
        {
            get { return false; }
            set { }
        }

        public static bool isDeviceActive
        {
            get { return false; }
        }

        public static string loadedDeviceName
        {
            get { return string.Empty; }
        }

        public static string[] supportedDevices
        {
            get { return new string[0]; }
        }

        public static float eyeTextureResolutionScale
        {
            get { return s_eyeTextureResolutionScale; }
            set { s_eyeTextureResolutionScale = value; }
        }

        public static float renderViewportScale { get; set; } = 1f;

        public static bool showDeviceView { get; set; } = true;

        public static int eyeTextureWidth
        {
            get { return 0; }
        }

        public static int eyeTextureHeight
        {
            get { return 0; }
        }

        public static void LoadDeviceByName(string deviceName)
        {
        }
    }

    public static class XRDevice
    {
        public static bool isPresent
        {
            get { return false; }
        }

        public static string model
        {
            get { return string.Empty; }
        }

        public static float refreshRate
        {
            get { return 0f; }
        }

        public static float fovZoomFactor { get; set; } = 1f;
    }
}

namespace UnityEngine.VR
{
    /// <summary>The pre-2017.2 name of XRSettings.</summary>
    public static class VRSettings
    {
        public static bool enabled
        {
            get { return UnityEngine.XR.XRSettings.enabled; }
            set { UnityEngine.XR.XRSettings.enabled = value; }
        }

        public static string loadedDeviceName
        {
            get { return UnityEngine.XR.XRSettings.loadedDeviceName; }
        }

        public static float renderScale
        {
            get { return UnityEngine.XR.XRSettings.eyeTextureResolutionScale; }
            set { UnityEngine.XR.XRSettings.eyeTextureResolutionScale = value; }
        }
    }

    /// <summary>The pre-2017.2 name of XRDevice.</summary>
    public static class VRDevice
    {
        public static bool isPresent
        {
            get { return UnityEngine.XR.XRDevice.isPresent; }
        }

        public static string model
        {
            get { return UnityEngine.XR.XRDevice.model; }
        }
    }
}

namespace UnityEngine.VR.Utilities
{
    // The game imports this namespace (from an editor VR utilities package) without using a name from it.
    /// <summary>Object helpers of the VR utilities: play-mode safe destroy.</summary>
    public static class ObjectUtils
    {
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj != null)
            {
                Object.Destroy(obj, t);
            }
        }
    }
}
