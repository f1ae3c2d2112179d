using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// The stops of the desktop (non-VR) camera in the realm and while spectating. The camera starts at a starting
    /// stop (chosen from the StartingPositionsMap on the same object), flies along the linked stops to the home stop,
    /// and the user then steps to the next and previous stops, jumps to the tab target and back, or returns home.
    /// Player moves the camera; this class keeps which stop is current and picks the destinations.
    /// </summary>
    public class PointsOfInterest : MonoBehaviour
    {
        /// <summary>The stop the fly-in ends at and ReturnHome goes back to.</summary>
        public CameraPosition HomePosition;

        /// <summary>The stop the tab key jumps to (and away from, on the second press).</summary>
        public CameraPosition TabTargetPosition;

        private CameraPosition m_startPosition;
        private CameraPosition m_positionBeforeTab;

        /// <summary>The stop the camera is at or moving to; null when it was moved elsewhere (e.g. to a tower).</summary>
        public CameraPosition CurrentPosition { get; set; }

        public void Awake()
        {
            _initStart();
        }

        public void Start()
        {
            // the stops may have been linked after Awake (objects built by code rather than loaded with a scene)
            _initStart();
        }

        /// <summary>Sets the stop that ReturnToStart goes to; without one, the home stop.</summary>
        public void SetStartingPositions(CameraPosition start)
        {
            m_startPosition = start;
        }

        /// <summary>Makes the starting stop current (the beginning of the fly-in).</summary>
        public void ReturnToStart()
        {
            CurrentPosition = m_startPosition != null ? m_startPosition : HomePosition;
            m_positionBeforeTab = null;
        }

        /// <summary>Makes the home stop current.</summary>
        public void ReturnHome()
        {
            CurrentPosition = HomePosition;
            m_positionBeforeTab = null;
        }

        /// <summary>Steps to the next stop and returns it; null at the end of the path (the current stop stays).</summary>
        public CameraPosition Next()
        {
            return _step(CurrentPosition != null ? CurrentPosition.Next : HomePosition);
        }

        /// <summary>Steps to the previous stop and returns it; null at the start of the path (the current stop stays).</summary>
        public CameraPosition Prev()
        {
            return _step(CurrentPosition != null ? CurrentPosition.Prev : HomePosition);
        }

        /// <summary>
        /// The tab key: away from the tab target, makes it current and returns it; at the tab target, goes back to
        /// the stop before and returns null (the camera then returns to where it was).
        /// </summary>
        public CameraPosition GetTabDestination()
        {
            if (TabTargetPosition == null)
            {
                return null;
            }

            if (CurrentPosition != TabTargetPosition)
            {
                m_positionBeforeTab = CurrentPosition;
                CurrentPosition = TabTargetPosition;
                return TabTargetPosition;
            }

            CurrentPosition = m_positionBeforeTab;
            m_positionBeforeTab = null;
            return null;
        }

        private CameraPosition _step(CameraPosition dest)
        {
            if (dest == null)
            {
                return null;
            }

            CurrentPosition = dest;
            m_positionBeforeTab = null;
            return dest;
        }

        private void _initStart()
        {
            if (m_startPosition == null)
            {
                StartingPositionsMap map = GetComponent<StartingPositionsMap>();
                if (map != null)
                {
                    m_startPosition = map.FirstRealmEnterPosition;
                }
            }

            if (CurrentPosition == null)
            {
                ReturnToStart();
            }
        }
    }
}
