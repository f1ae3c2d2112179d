/*
 * Draws a targeting arc from a source point to a target entity every frame, using a private copy
 * of the TargettingArc prefab made in Start. SetTarget stores the source position, the target and
 * the arc's peak height; Update then rebuilds three shape points (target at index 0, peak at 1,
 * source at 2) and shows the arc, or hides it once the target is null. Start must have run before
 * Update, because Update reads the arc copy.
 */
using System;
using UnityEngine;
using RALRENOR.Entities;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

namespace RALRENOR.Util
{
    public class TargettingIndicator : MonoBehaviour
    {
        public ArcReactor_Arc TargettingArc;
        /// <summary>
        /// The prefab copy that is actually drawn, parented to this object so it moves and is
        /// destroyed with it.
        /// </summary>
        private ArcReactor_Arc m_targettingArcInstance;

        private Entity m_target;
        Vector3 m_sourcePos;

        GameObject m_blocker;
        /// <summary>
        /// Height of the arc's middle point above the source position's y, not an absolute world
        /// height.
        /// </summary>
        float m_midPoint;
        private bool m_blocked;

        private void Start()
        {
            m_targettingArcInstance = Instantiate(TargettingArc);
            m_targettingArcInstance.gameObject.SetActive(false);
            m_targettingArcInstance.transform.parent = this.transform;
        }

        void Update()
        {
            if (m_target != null)
            {
                // Only an empty array is replaced with three points; any non-empty array is
                // assumed to hold at least three.
                if (m_targettingArcInstance.shapePoints.Length == 0)
                {
                    m_targettingArcInstance.shapePoints = new Vector3[3];
                }

                m_targettingArcInstance.shapePoints[2] = m_sourcePos;
                m_targettingArcInstance.shapePoints[0] = m_target.GetPos();
                m_targettingArcInstance.shapePoints[0].y += m_target.GetVerticalTargetOffset();

                var endPos = m_targettingArcInstance.shapePoints[0];
                var startPos = m_targettingArcInstance.shapePoints[2];
                var v = (endPos - startPos).normalized;
                var distance = Vector3.Distance(startPos, endPos);
                // Halfway point on the straight line between the ends; for example, start (0,0,0)
                // and end (4,0,0) give (2,0,0), and with m_midPoint 3 the next line lifts it to
                // (2,3,0).
                var midPoint = (v * distance) / 2f + startPos;
                midPoint.y = m_midPoint + m_sourcePos.y;
                m_targettingArcInstance.shapePoints[1] = midPoint;
                m_targettingArcInstance.interpolation = ArcReactor_Arc.InterpolationType.CatmullRom_Splines;

                if( !m_targettingArcInstance.gameObject.activeSelf )
                {
                    m_targettingArcInstance.gameObject.SetActive(true);
                }
            }
            else
            {
                if( m_targettingArcInstance.gameObject.activeSelf )
                {
                    m_targettingArcInstance.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Passing a null target hides the arc on the next Update.
        /// </summary>
        public void SetTarget(Vector3 sourcePos, Entity target, float midPoint)
        {
            m_target = target;
            m_sourcePos = sourcePos;
            m_blocked = false;
            m_midPoint = midPoint;
        }
    }
}
