using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// Shakes the camera (or the Target transform) for a while, e.g. when a Fire From Sky fireball lands: a random
    /// offset that fades out over the shake's duration, undone each frame before the next one is added.
    /// </summary>
    public class CameraShaker : SingletonBehaviour<CameraShaker>
    {
        /// <summary>The transform moved; the main camera's when unset.</summary>
        public Transform Target;
        /// <summary>Offset in metres per unit of strength.</summary>
        public float DistancePerStrength = 0.01f;

        private float m_duration;
        private float m_remaining;
        private float m_strength;
        private Vector3 m_appliedOffset;
        private Transform m_shaken;

        public bool IsShaking
        {
            get { return m_remaining > 0.0f; }
        }

        /// <summary>Starts a shake; a stronger or longer one already running is kept.</summary>
        public void Shake(float duration, float strength)
        {
            if (duration <= 0.0f || strength <= 0.0f)
            {
                return;
            }
            if (IsShaking && m_strength * m_remaining >= strength * duration)
            {
                return;
            }
            m_duration = duration;
            m_remaining = duration;
            m_strength = strength;
        }

        public void LateUpdate()
        {
            _removeOffset();
            if (!IsShaking)
            {
                return;
            }

            m_remaining -= Time.deltaTime;
            Transform target = Target;
            if (target == null && Camera.main != null)
            {
                target = Camera.main.transform;
            }
            if (target == null || m_remaining <= 0.0f)
            {
                return;
            }

            float fade = m_remaining / m_duration;
            m_appliedOffset = Random.insideUnitSphere * (m_strength * DistancePerStrength * fade);
            target.localPosition += m_appliedOffset;
            m_shaken = target;
        }

        public void OnDisable()
        {
            _removeOffset();
        }

        private void _removeOffset()
        {
            if (m_shaken != null)
            {
                m_shaken.localPosition -= m_appliedOffset;
            }
            m_shaken = null;
            m_appliedOffset = Vector3.zero;
        }
    }
}
