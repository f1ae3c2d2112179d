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

        public static float eyeTextureResolutionScale
        {
            get { return s_eyeTextureResolutionScale; }
            set { s_eyeTextureResolutionScale = value; }
        }
    }
}

namespace UnityEngine.VR
{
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
