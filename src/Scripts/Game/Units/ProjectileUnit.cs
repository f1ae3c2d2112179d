/*
 * Fires projectiles at a moment set by the animation, on non-master clients. SignalClientFire
 * sends a ClientFireProjectile RPC with the target's id, and _onRPCEvent hands it to
 * _fireProjectileAtUnit, which records the target and sets m_firing. While firing, Update keeps
 * the attack parameters aimed at the target. Once the projectileReleased event sets
 * m_fireTheCannons, the next Update releases the projectile through ProjectileManager and clears
 * both flags. Hits trigger a local explosion when the renderer has one.
 */
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Projectiles;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units
{
    public class ProjectileUnit : Unit, IAnimEventListener
    {
        [Header("Projectile Unit")]
        public GameObject ProjectilePrefab;
        public StatusEffectArea ProjectileStatusEffectArea;
        public bool OverriteProjectileMat;

        [Sirenix.OdinInspector.FoldoutGroup("Launch Point Bone")]
        public Transform ProjectileLaunchPoint;
        [Sirenix.OdinInspector.FoldoutGroup("Launch Point Bone")]
        public string AnimInstLaunchPoint;

        /// <summary>
        /// Static, so it is shared by all projectile units and set by the first Start that runs on
        /// a non-master client.
        /// </summary>
        private static bool s_calculatedHashes;

        /// <summary>
        /// Stays zero unless the projectile prefab has a SphereCollider.
        /// </summary>
        protected float m_projectileRadius;
        protected ProjectileAttackParam m_attackParam;
        protected Projectile m_firedProjectile;
        protected Entity m_target;
        protected bool m_forceTrackTarget;
        /// <summary>
        /// m_firing means a fire request arrived, and m_fireTheCannons means the release animation
        /// event fired; Update needs both before it releases a projectile.
        /// </summary>
        protected bool m_firing;
        protected bool m_fireTheCannons;

        public override void Start()
        {
            base.Start();
            m_fireTheCannons = false;
            m_firing = false;

            if (!PhotonNetwork.isMasterClient && !s_calculatedHashes)
            {
                _calculateHashes();
            }

            Renderer.AddAnimEventListener("projectileReleased", this);
            // A fresh parameter object, filled in by Update while firing.
            m_attackParam = new ProjectileAttackParam();
            _setProjectileRadius();
        }

        public override void Update()
        {
            base.Update();
            if (!PhotonNetwork.isMasterClient && m_firing)
            {
                // With no target resolved, the last parameters are reused and the projectile is
                // fired with target id -1.
                if (m_target != null)
                {
                    EntityUtil.UpdateProjectileEntityAttackParam(m_target, this, ref m_attackParam);
                }

                if (m_fireTheCannons)
                {
                    _releaseProjectile();
                }
            }
        }

        public void SignalClientFire(Entity target)
        {
            _getRPCWriter((byte)UnitRPC.ClientFireProjectile).WriteNetId(target.NetId);
            _sendRPC((byte)UnitRPC.ClientFireProjectile);
        }
        
        /// <summary>
        ///  From animation anim events
        /// </summary>
        /// <param name="eventName"></param>
        public virtual void EventTriggered(string eventName)
        {
            // Actual attack event
            if (eventName == "projectileReleased")
            {
                m_fireTheCannons = true;
            }
        }

        public override float GetProjectileRadius()
        {
            return m_projectileRadius;
        }

        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            Unit.UnitRPC rpc = (Unit.UnitRPC)eventId;
            // The base handler always runs first; ClientFireProjectile is then reported as handled
            // whatever base returned.
            bool handled = base._onRPCEvent(eventId, data);
            if (rpc == UnitRPC.ClientFireProjectile)
            {
                _fireProjectileAtUnit(data);
                return true;
            }

            return handled;
        }
        
        protected virtual void _releaseProjectile()
        {
            m_firing = false;
            m_fireTheCannons = false;
            bool trackTarget = false;
            // A flying target sets both tracking arguments; otherwise m_forceTrackTarget can still
            // turn on the first.
            if (m_target && m_target.CurrentKeywordStats.Flying)
            {
                trackTarget = true;
            }

            m_firedProjectile = ProjectileManager.Instance.FireProjectile(GetProjectileLaunchPoint(), m_attackParam.Position, m_attackParam.Time, m_target ? m_target.NetId : -1,
                _onProjectileHit, ProjectilePrefab.name, OverriteProjectileMat ? Renderer.GetSharedMaterial() : null, trackTarget || m_forceTrackTarget, trackTarget);
        }

        public Vector3 GetProjectileLaunchPoint()
        {
            var renderer = Renderer as BasicUnitRenderer;
            // Uses the animation-instance bone named AnimInstLaunchPoint when that is available,
            // and the ProjectileLaunchPoint transform otherwise.
            if (renderer != null && !renderer.DontUseAnimInstance)
            {
                return renderer.GetBonePositionFromAnimInst(AnimInstLaunchPoint);
            }
            return ProjectileLaunchPoint.position;
        }
        
        protected virtual void _fireProjectileAtUnit(GameNetReader reader)
        {
            m_firing = true;
            
            int targetId = reader.ReadNetId();
            // The as cast gives null for a missing or non-Entity object, and Update then fires
            // without a target.
            m_target = NetManager.Instance.GetEntityWithNetId(targetId) as Entity;
        }
        
        private void _calculateHashes()
        {
            s_calculatedHashes = true;
        }
        
        private void _onProjectileHit(Projectile projectile, Entity entityToHit)
        {
            Vector3 hitPos = projectile.transform.position;
            // Visual only: plays the renderer's explosion locally at the projectile's position; no
            // damage is applied here.
            if (Renderer != null && Renderer.HasExplosionPrefab())
            {
                ExplosionManager.Instance.TriggerLocalExplosion(Renderer.GetExplosionName(), hitPos);
            }
        }

        protected virtual void _setProjectileRadius()
        {
            // The radius is read from the prefab asset, not from a spawned projectile.
            SphereCollider collider = ProjectilePrefab.GetComponent<SphereCollider>();
            if (collider)
            {
                m_projectileRadius = collider.radius;
            }
        }
    }
}
