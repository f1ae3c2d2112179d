/*
 * Base for projectiles that may come from an object pool. Fire clears trails, marks the projectile
 * fired and starts its visual. A collision, trigger, within-distance check or subclass call then
 * reaches _onHitTarget, which raises OnProjectileHit, ends the visual and clears the fired flag.
 * _destroy either starts a delay that Update counts down or acts at once, freeing the object to
 * its pool after removing every hit handler, or destroying it. OnReset returns the shared state to
 * its unfired defaults so a pooled instance can be set up and fired again.
 */
namespace RALRENOR.Projectiles
{
    using Entities;
    using UnityEngine;
    using Units;

    public abstract class Projectile : MonoBehaviour
    {
        /// <summary>
        /// Raised once per firing from _onHitTarget. entityHit is null when the contact had no Unit
        /// or Tower.
        /// </summary>
        public delegate void ProjectileHitDelegate(Projectile projectile, Entity entityHit);
        public event ProjectileHitDelegate OnProjectileHit;

        public bool BypassIgnoreProjectiles;
        public bool DealtDamage;
        public bool OrientToPath = true;
        public float OnHitLifetime;
        public ProjectileVisual Visual;
        /// <summary>
        /// Seconds m_currTime may run before both it and m_startCounting are cleared.
        /// </summary>
        protected const float ERROR_TIME = 4f;
        protected float m_currTime;
        

        protected string m_debugState = "";

        protected bool m_startCounting;

        protected Entity m_targetToTrack;
        protected bool m_tracking;

        protected Vector3 m_targetPos;

        protected Vector3 m_velocity;

        protected bool m_beenFired;
        /// <summary>
        /// When set, Update treats coming within m_radius of m_targetPos as a hit.
        /// </summary>
        protected bool m_useWithinDistanceCheck;
        protected float m_radius;
        /// <summary>
        /// Set on the first hit so that collisions, triggers and the distance check produce at most
        /// one hit per flight. Only OnReset clears it.
        /// </summary>
        protected bool m_hitTarget;
        private ProjectileVisual m_visual;
        private ObjectPool m_ownerPool;
        /// <summary>
        /// Positive while a delayed destroy is pending; Update counts it down.
        /// </summary>
        private float m_destroyDelay;

        private TrailRenderer[] m_trailRenderers;

        public abstract void SetTarget(Vector3 target, float time, Entity toTrack = null, bool directFlight = false, Vector3 pseudoLaunchPos = new Vector3());
        public abstract float CalculcateMidHeight(Vector3 start, Vector3 target, float time);

        public abstract void Deflect(Vector3 direction, float Force);

        public bool WaitingForDestroy
        {
            get
            {
                return m_destroyDelay > 0f;
            }
        }

        public virtual void Awake()
        {
            if (Visual != null)
            {
                // The visual is instantiated as a child once and reused across pool cycles.
                m_visual = Instantiate(Visual, transform);
            }

            // Trail renderers are gathered once here, so ones added later are not cleared by Fire
            // or _onHitTarget.
            m_trailRenderers = GetComponentsInChildren<TrailRenderer>();
        }

        public void SetOwnerPool(ObjectPool pool)
        {
            m_ownerPool = pool;
        }

        public virtual void Fire()
        {
            // Clearing trails stops a reused projectile from drawing a streak from its previous
            // position.
            for(int i = 0; i < m_trailRenderers.Length; ++i)
            {
                m_trailRenderers[i].Clear();
            }

            m_beenFired = true;

            if (m_visual != null)
            {
                m_visual.BeginVisual(this);
            }
        }

        public virtual void ReturnToPool()
        {
            _destroy();
        }

        public virtual void Update()
        {
            if (m_startCounting)
            {
                m_currTime += Time.deltaTime;
            }
            // The error timer resets only when no destroy is pending.
            if (ERROR_TIME <= m_currTime && !WaitingForDestroy)
            {
                m_startCounting = false;
                m_currTime = 0f;
            }

            if (WaitingForDestroy)
            {
                // When the delay runs out, _destroy is called with zero delay, which frees or
                // destroys the object.
                m_destroyDelay -= Time.deltaTime;
                if (m_destroyDelay <= 0f)
                {
                    m_destroyDelay = 0f;
                    _destroy();
                }

            }

            // After a hit, neither the distance check nor the visual update runs again until
            // OnReset.
            if (m_hitTarget)
            {
                return;
            }

            if (m_useWithinDistanceCheck && m_beenFired && MathUtil.WithinDistance(transform.position, m_targetPos, m_radius))
            {
                m_hitTarget = true;
                _onHitTarget();
            }

            if (m_visual != null)
            {
                m_visual.UpdateVisual(Time.deltaTime);
            }
        }

        protected void _destroy(float delay = 0f)
        {
            // A positive delay only schedules destruction; zero or a negative delay destroys now.
            if (delay > 0f)
            {
                m_destroyDelay = delay;
                return;
            }

            if (m_ownerPool != null)
            {
                // Pooled projectiles drop all hit handlers before being freed, so a reused
                // instance does not call callbacks from its last firing.
                if (OnProjectileHit != null)
                {
                    System.Delegate[] handlers = OnProjectileHit.GetInvocationList();
                    for (int i = 0; i < handlers.Length; i++)
                    {
                        OnProjectileHit -= (ProjectileHitDelegate)handlers[i];
                    }
                }

                m_ownerPool.Free(gameObject);
            }
            else
            {
                // Without an owner pool, the GameObject is destroyed outright.
                Destroy(gameObject);
            }
        }

        public void OnCollisionEnter(Collision collision)
        {
            // Contacts with a ProjectileShield, any contact after the first, and contacts before
            // Fire are ignored.
            if (collision.collider.GetComponent<ProjectileShield>() != null || m_hitTarget || !m_beenFired)
            {
                return;
            }

            m_hitTarget = true;

            Entity entity = null;
            // A Unit is looked for first, then a Tower. If neither is found, the hit still counts,
            // with a null entity.
            entity = collision.collider.GetComponent<Unit>();

            if (entity == null)
            {
                entity = collision.collider.GetComponent<Tower>();
            }

            _onHitTarget(entity);
        }

        void OnTriggerEnter(Collider collider)
        {
            // Trigger colliders get the same filtering and Unit-then-Tower lookup as
            // OnCollisionEnter.
            if (collider.GetComponent<ProjectileShield>() != null || m_hitTarget || !m_beenFired)
            {
                return;
            }

            m_hitTarget = true;

            Entity entity = null;
            entity = collider.GetComponent<Unit>();

            if (entity == null)
            {
                entity = collider.GetComponent<Tower>();
            }

            _onHitTarget(entity);
        }

        protected virtual void _onHitTarget(Entity entityHit = null)
        {
            // Because m_beenFired is cleared at the end, repeat calls do nothing until the next
            // Fire.
            if (!m_beenFired)
            {
                return;
            }

            if (OnProjectileHit != null)
            {
                OnProjectileHit(this, entityHit);
            }

            for (int i = 0; i < m_trailRenderers.Length; ++i)
            {
                // The check skips trail renderers that have since been destroyed.
                if (m_trailRenderers[i])
                {
                    m_trailRenderers[i].Clear();
                }
            }

            if (m_visual != null)
            {
                m_visual.EndVisual();
            }

            m_beenFired = false;
        }

        //A workaround for Parabolic Projectiles
        public virtual bool FollowsParabola()
        {
            return false;
        }

        public virtual void OnReset()
        {
            // Returns the projectile to its unfired state for pool reuse. Hit handlers are not
            // touched here, because _destroy removes them for pooled objects.
            m_targetToTrack = null;
            m_tracking = false;

            m_targetPos = m_velocity = Vector3.zero;

            m_beenFired = false;
            m_useWithinDistanceCheck = false;
            m_radius = 0f;

            m_destroyDelay = 0f;

            m_hitTarget = false;

            m_currTime = 0f;
            m_startCounting = false;

            DealtDamage = false;

            if (m_visual)
            {
                m_visual.ResetVisual();
            }
        }
    }
}
