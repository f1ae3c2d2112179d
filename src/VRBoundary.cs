/*
 * Reads the Oculus play-area boundary lazily, converting its points to world space through this
 * object's transform and averaging them into a center. Both public properties run the same fetch
 * on first access and keep the result once at least one corner exists, so an empty boundary is
 * fetched again on every later read. The static Instance points at whichever component ran Awake
 * last.
 */
using System;
using UnityEngine;

namespace RALRENOR
{
    public class VRBoundary : MonoBehaviour
    {
        private Vector3 m_vBoundaryCenter;

        private Vector3[] m_aBoundaryCorners;

        private bool m_hasCalculated;

        public Vector3[] BoundaryCorners
        {
            get
            {
                if (!this.m_hasCalculated)
                {
                    this.GrabOculusBoundary();
                    this.m_hasCalculated = this.m_aBoundaryCorners.Length > 0;
                }
                return this.m_aBoundaryCorners;
            }
        }

        public Vector3 BoundaryCenter
        {
            get
            {
                if (!this.m_hasCalculated)
                {
                    this.GrabOculusBoundary();
                    this.m_hasCalculated = this.m_aBoundaryCorners.Length > 0;
                }
                return this.m_vBoundaryCenter;
            }
        }

        private void GrabOculusBoundary()
        {
            // Older plugin versions get a single zero corner and a zero center, and because that
            // array is not empty the result is cached and never fetched again.
            if (OVRPlugin.version < new Version(1, 8, 0))
            {
                this.m_vBoundaryCenter = Vector3.zero;
                this.m_aBoundaryCorners = new Vector3[] { Vector3.zero };
                return;
            }
            OVRPlugin.BoundaryGeometry boundaryGeometry = OVRPlugin.GetBoundaryGeometry(OVRPlugin.BoundaryType.PlayArea);
            this.m_vBoundaryCenter = Vector3.zero;
            if (boundaryGeometry.PointsCount == 0)
            {
                this.m_aBoundaryCorners = new Vector3[0];
                return;
            }
            this.m_aBoundaryCorners = new Vector3[boundaryGeometry.PointsCount];
            for (int i = 0; i < boundaryGeometry.PointsCount; i++)
            {
                // Points are transformed when fetched, so the cached corners and center reflect
                // this transform as it was at that moment.
                Vector3 vector3 = this.transform.TransformPoint(OVRExtensions.FromVector3f(boundaryGeometry.Points[i]));
                this.m_vBoundaryCenter += vector3;
                this.m_aBoundaryCorners[i] = vector3;
            }
            this.m_vBoundaryCenter = this.m_vBoundaryCenter / (float)boundaryGeometry.PointsCount;
        }

        public static VRBoundary Instance
        {
            get
            {
                return VRBoundary.instance;
            }
        }

        private void Awake()
        {
            VRBoundary.instance = this;
        }

        private static VRBoundary instance;
    }
}
