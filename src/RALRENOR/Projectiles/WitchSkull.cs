/*
 * Drives a projectile that first climbs briefly at a slowing speed, then flies straight at a fixed
 * or tracked target while its Visuals child spirals around the flight line. Fire starts the
 * looping trail sound and arms the climb. Once TimeToIgnite has passed, Update aims the root,
 * starts the trail particles and switches to flight, which calls _updateAngle then _updateVisuals
 * each frame. The root transform carries the collision. A hit or a deflect goes through
 * _onHitTarget, which stops the sound and schedules destruction once per flight.
 */
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.Projectiles
{
    public class WitchSkull : Projectile
    {
        public float StartingRadiusOffset = 1;
        public float RadialShrinkSpeed = 0.2f;
        [Header("Controls the speed at which the skull goes in a circle in degrees")]
        public float AngularSpeedDegrees = 10;
        public float TimeToIgnite = 0.1f;
        public float FlySpeed = 1;
        public float RisingSpeed = 0.5f;
        public GameObject Visuals;
        public ParticleSystem SkullTrail;

        [Header("Wwise Events for Projectile")]
        public string TrailLoopStartEvent;
        public string TrailLoopStopEvent;

        private bool m_inAir = false;
        private Vector3 m_position;
        /// <summary>
        /// Position of the Visuals child, moved apart from the root so the skull can orbit the
        /// flight line.
        /// </summary>
        private Vector3 m_visualPosition;
        /// <summary>
        /// Point on the orbit circle that the visuals steer toward; it collapses onto the root
        /// position near the target.
        /// </summary>
        private Vector3 m_desiredRadialOffsetPos;
        private float m_elapsedTime;
        private float m_speed;
        private float m_currentAngle;
        private float m_spinningRadius;
        /// <summary>
        /// Squared distance, about 0.84 units, inside which the orbit is dropped and the visuals
        /// head for the root.
        /// </summary>
        private const float DISTANCE_TO_DIRECT_SQ = 0.7f;
        private float m_currentRisingSpeed;
        /// <summary>
        /// Set in SetTarget so that the climb speed falls linearly to zero at TimeToIgnite.
        /// </summary>
        private float m_risingDeceleration;
        private bool m_rising = false;

        /// Life Cycle ///

        public void Awake()
        {
            base.Awake();

            SphereCollider sphere = GetComponent<SphereCollider>();
            if (sphere == null)
            {
                Debug.LogError("There is no sphere collider attached to witch skull projectile!");
            }

            // Caches the collider radius as the base class's hit radius and turns on the base
            // distance check.
            m_radius = sphere.radius;
            m_useWithinDistanceCheck = true;
        }

        /// <summary>
        /// Example: RisingSpeed 0.5 and TimeToIgnite 0.1 give a deceleration of -5 per second
        /// squared, so the skull rises about 0.025 units before igniting.
        /// </summary>
        public override void SetTarget(Vector3 target, float time, Entity entityToTrack = null, bool directFlight = false, Vector3 launchPos = new Vector3())
        {
            m_targetPos = target;
            m_elapsedTime = 0;
            m_speed = FlySpeed;
            m_risingDeceleration = -RisingSpeed / TimeToIgnite;
            m_currentRisingSpeed = RisingSpeed;
            m_targetToTrack = entityToTrack;
        }

        /// <summary>
        /// Returns the plain average of the start and target heights; time is not used.
        /// </summary>
        public override float CalculcateMidHeight(Vector3 start, Vector3 target, float time)
        {
            return (target.y + start.y) / 2;
        }

        public override void Deflect(Vector3 direction, float Force)
        {
            _onHitTarget(null);// Destroy the WitchSkull on deflect
        }

        public override void Update()
        {
            base.Update();

            if (m_inAir)
            {
                m_position = transform.position;
                float delta = Time.deltaTime;

                m_elapsedTime += delta;

                // Climb phase: only the height changes, by a speed that shrinks each frame until
                // ignition.
                if (m_rising)
                {
                    m_position.y += m_currentRisingSpeed * delta;
                    m_currentRisingSpeed += m_risingDeceleration * delta;

                    transform.position = m_position;

                    // Ignition runs once, because m_rising is cleared and later frames take the
                    // flight path below.
                    if (m_elapsedTime >= TimeToIgnite)
                    {
                        m_rising = false;

                        if (SkullTrail)
                        {
                            SkullTrail.Play();
                        }

                        if (m_targetToTrack)
                        {
                            m_targetPos = m_targetToTrack.GetPos();
                        }

                        Vector3 dir = (m_targetPos - m_position).normalized;
                        transform.forward = dir;

                        m_desiredRadialOffsetPos = transform.right * StartingRadiusOffset;
                        m_spinningRadius = StartingRadiusOffset;
                        m_currentAngle = 0;
                        m_visualPosition = m_position;
                    }

                    return;
                }

                // A tracked entity's position is re-read every frame, so the skull homes on it;
                // otherwise the target stays fixed.
                if (m_targetToTrack)
                {
                    m_targetPos = m_targetToTrack.GetPos();
                }

                Vector3 direction = (m_targetPos - m_position).normalized;
                m_position += direction * (m_speed * delta);
                transform.forward = direction;

                // The visuals first step toward the target at the root's speed, then
                // _updateVisuals adds a second step toward the orbit point, so they keep pace
                // while being pulled sideways.
                Vector3 visualDir = (m_targetPos - m_visualPosition).normalized;
                Visuals.transform.forward = visualDir;
                m_visualPosition += visualDir * (m_speed * delta);

                _updateAngle(delta);
                _updateVisuals(delta);

                // The radius shrinks by RadialShrinkSpeed units per second, so the spiral tightens
                // as the flight goes on.
                m_spinningRadius -= delta * RadialShrinkSpeed;

                transform.position = m_position;
            }
        }

        public void OnDrawGizmosSelected()
        {
            if (m_rising) return;

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(m_desiredRadialOffsetPos, 0.1f);
        }

        protected override void _onHitTarget(Entity entityHit)
        {
            base._onHitTarget(entityHit);

            // This guard makes the stop sound and the destruction happen once, even if a hit and a
            // deflect both arrive.
            if (!m_inAir) return;

            m_inAir = false;

            // Wwise trailing sound
            AkSoundEngine.PostEvent(TrailLoopStopEvent, gameObject);

            _destroy(OnHitLifetime);
        }

        public override void Fire()
        {
            base.Fire();

            // Wwise Sounds
            AkSoundEngine.PostEvent(TrailLoopStartEvent, gameObject);

            m_inAir = true;
            m_rising = true;
        }

        /// Helpers ///
        private void _updateAngle(float delta)
        {
            // Within sqrt(0.7) of the target, the orbit point is pinned to the root so the visuals
            // converge on the real hit point.
            if (Vector3.SqrMagnitude(m_targetPos - m_position) < DISTANCE_TO_DIRECT_SQ)
            {
                m_desiredRadialOffsetPos = m_position;
                return;
            }

            m_currentAngle += delta * AngularSpeedDegrees;
            // The angle walks a circle in the root's local XY plane, which lies across the flight
            // direction: 0 degrees is local up and 90 degrees is local right. At 10 degrees per
            // second, a full turn takes 36 seconds.
            Vector3 offset = new Vector3(Mathf.Sin(Mathf.Deg2Rad * m_currentAngle), Mathf.Cos(Mathf.Deg2Rad * m_currentAngle), 0);
            offset = (transform.rotation * offset).normalized;

            m_desiredRadialOffsetPos = offset * m_spinningRadius;
            m_desiredRadialOffsetPos += m_position;
        }

        private void _updateVisuals(float delta)
        {
            // The direction is normalized, so a large gap is closed at flight speed over several
            // frames rather than in one jump.
            Vector3 direction = (m_desiredRadialOffsetPos - m_visualPosition).normalized;
            m_visualPosition += direction * delta * m_speed;

            if (Visuals)
            {
                Visuals.transform.position = m_visualPosition;
            }
        }

        /// <summary>
        /// The hit radius taken in Awake is saved before base.OnReset and restored afterward, with
        /// the distance-check flag, so a reset skull keeps both.
        /// </summary>
        public override void OnReset()
        {
            float radius = m_radius;

            base.OnReset();

            m_inAir = false;
            m_position = m_visualPosition = m_desiredRadialOffsetPos = Vector3.zero;
            m_elapsedTime = m_speed = m_currentAngle = m_spinningRadius = 0;
            m_radius = radius;
            m_useWithinDistanceCheck = true;
        }
    }
}
