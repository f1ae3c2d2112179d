// Stand-in for the Oculus Integration (Oculus Utilities for Unity): OVRManager, OVRCameraRig, OVRGazePointer,
// OVRPlugin (boundary) and OVRExtensions. No Oculus runtime or headset is present: OVRManager.instance is the
// OVRManager in the scene if one exists, it never has VR focus, and the focus events never fire. OVRPlugin
// reports version 0.0.0 (no runtime) and an empty boundary. The gaze pointer keeps what it is given.
using System;
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public static OVRManager instance { get; private set; }

    /// <summary>Whether the app has the headset's VR focus; no headset, so false.</summary>
    public static bool hasVrFocus
    {
        get { return false; }
    }

    public static event Action VrFocusLost;
    public static event Action VrFocusAcquired;
    public static event Action InputFocusLost;
    public static event Action InputFocusAcquired;

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

public class OVRCameraRig : MonoBehaviour
{
}

public class OVRGazePointer : MonoBehaviour
{
    private static OVRGazePointer s_instance;

    public Transform rayTransform;

    private Vector3 m_cursorStart;
    private Vector3 m_cursorDestination;
    private Vector3 m_cursorNormal;
    private bool m_showRequested;

    /// <summary>The gaze pointer in the scene, or null.</summary>
    public static OVRGazePointer instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<OVRGazePointer>();
            }
            return s_instance;
        }
    }

    /// <summary>Places the cursor at the hit point of a ray from start.</summary>
    public void SetCursorStartDest(Vector3 start, Vector3 dest, Vector3 normal)
    {
        m_cursorStart = start;
        m_cursorDestination = dest;
        m_cursorNormal = normal;
    }

    public void RequestShow()
    {
        m_showRequested = true;
    }
}

public static class OVRPlugin
{
    public enum BoundaryType
    {
        OuterBoundary = 0x0001,
        PlayArea = 0x0100
    }

    public struct Vector3f
    {
        public float x;
        public float y;
        public float z;
    }

    public struct BoundaryGeometry
    {
        public BoundaryType BoundaryType;
        public Vector3f[] Points;
        public int PointsCount;
    }

    /// <summary>The Oculus runtime's plugin version; none is installed, so 0.0.0.</summary>
    public static Version version
    {
        get { return new Version(0, 0, 0); }
    }

    /// <summary>The boundary of the tracked space; no headset, so no points.</summary>
    public static BoundaryGeometry GetBoundaryGeometry(BoundaryType boundaryType)
    {
        BoundaryGeometry geometry = new BoundaryGeometry();
        geometry.BoundaryType = boundaryType;
        geometry.Points = new Vector3f[0];
        geometry.PointsCount = 0;
        return geometry;
    }
}

public static class OVRExtensions
{
    public static Vector3 FromVector3f(this OVRPlugin.Vector3f v)
    {
        return new Vector3(v.x, v.y, v.z);
    }
}
