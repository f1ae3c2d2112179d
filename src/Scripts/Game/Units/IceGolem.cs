/*
 * Drives an ice golem, a projectile unit whose health drains on its own and whose status-effect
 * area grows while it lives. Start spawns the ice-spike visuals and freezes the animation until
 * the golem's ScaleOverTime finishes, and _onSpawned binds the StatusEffectArea on the same
 * object. Each Update drains health, widens that area and applies debug render toggles. Released
 * projectiles report to OnProjectileHit, which places a StatusEffectArea on the ground; the
 * deathShatter animation event spawns gibs, hides the mesh and ends the area.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Gfx;
using RALRENOR.OptNet;
using RALRENOR.Projectiles;
using RALRENOR.Units.Goals;
using UnityEngine;

using GraphicsData = SSTP.GraphicsSettingsData;

namespace RALRENOR.Units
{
    public class IceGolem : ProjectileUnit, ProjectileAttackEntityGoal.IEventListener
    {
        private const float PROJECTOR_OFFSET = 1.06f;
        private const float PROJECTOR_MINIMUM = 0.3f;

        public float MeleeArcLength = 120.0f;
        public GameObject UnbrokenIceSpike;
        public GameObject DeathGibs;

        private GameObject m_unbrokenIceSpike;
        /// <summary>
        /// Broken spike spawned in world space and kept across scene loads; _resizeDoneCallback
        /// turns it on.
        /// </summary>
        private GameObject m_brokenIceSpike;

        /// <summary>
        /// Found in _onSpawned and null until then, so Update and the deathShatter handler check it
        /// first.
        /// </summary>
        private StatusEffectArea m_statusEffectArea;
        private float m_radiusIncreaseProgress;
        /// <summary>
        /// Makes _setupEffects run once, on the first Update.
        /// </summary>
        private bool m_fxInited;

        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.IceGolem);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, 2.0f));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new ProjectileAttackEntityGoal(this, EntityType.Unit, this, true));
            // Make custom igolem goal.
            m_goalSelector.AddGoal(new IceGolemAttackEntityGoal(this, EntityType.Unit));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));
        }

        public override void Start()
        {
            base.Start();
            _handleSFXSetup();
        }
        
        public void OnProjectileHit(Projectile projectile, Entity entityHit)
        {
            // Determine where to spawn the effect.
            RaycastHit hitInfo;
            var projPos = projectile.transform.position;
            var emitter = projPos;
            emitter.y += 1f;
            // The ray starts one unit above the projectile and goes straight down for up to five
            // units against the layer mask. If it hits, the area lands on that point; otherwise
            // the projectile position is used.
            bool emitterRaycast = Physics.Raycast(emitter, Vector3.down, out hitInfo, 5.0f, 1 << 12);
            projectile.DealtDamage = true;

            // Spawn effect.
            var statusEffectPrefab = ProjectileStatusEffectArea;
            if (statusEffectPrefab != null)
            {
                var statusEffectAreaInstance = Instantiate(statusEffectPrefab);
                // The area instance is left unparented and kept across scene loads.
                DontDestroyOnLoad(statusEffectAreaInstance);
                statusEffectAreaInstance.transform.position = (emitterRaycast) ? hitInfo.point : projPos;
            }
        }

        public override void Update()
        {
            if (!m_fxInited)
            {
                _setupEffects();
                m_fxInited = true;
            }
            base.Update();

            // wasDead is captured before draining, so the DEATH callback fires only on the frame
            // health first reaches the dead state. It fires only on the master client and only
            // when a callback is registered.
            bool wasDead = IsDead();
            // Drains MaxHealth over HealthDrainTime seconds. With MaxHealth 100, HealthDrainTime
            // 20 and a 0.02 s frame, 0.1 health is lost per frame, emptying a full bar in 20 s.
            // This runs on every client, not only the master.
            Health -= Time.deltaTime / CurrentBattleStats.HealthDrainTime * CurrentBattleStats.MaxHealth;
            if (PhotonNetwork.isMasterClient && IsDead() && !wasDead)
            {
                if (m_callbackFunctions[(int)Entity.EntityCallbackType.DEATH] != null)
                {
                    _invokeCallback(Entity.EntityCallbackType.DEATH, EntityType.Invalid, CurrentBattleStats.ExpKillModifier);
                }
            }

            // Growth stops once the golem is dead or progress reaches RadiusIncreaseTime. A
            // RadiusIncreaseTime of 0 fails this check, so the division below never gets a zero
            // divisor.
            if (m_statusEffectArea != null && !IsDead() && m_radiusIncreaseProgress < CurrentBattleStats.RadiusIncreaseTime)
            {
                m_radiusIncreaseProgress += Time.deltaTime;
                if (m_radiusIncreaseProgress > CurrentBattleStats.RadiusIncreaseTime)
                {
                    m_radiusIncreaseProgress = CurrentBattleStats.RadiusIncreaseTime;
                }
                // Lerp.
                var t = m_radiusIncreaseProgress / CurrentBattleStats.RadiusIncreaseTime;
                // Linear blend from RadiusIncreaseMin to RadiusIncreaseMax. With Min 2, Max 6 and
                // RadiusIncreaseTime 4, after 1 s t is 0.25 and the radius is 6 * 0.25 + 2 * 0.75
                // = 3.
                var newRadius = CurrentBattleStats.RadiusIncreaseMax * t + CurrentBattleStats.RadiusIncreaseMin * (1f - t);
                m_statusEffectArea.Radius = newRadius;
            }

            _updateRenderOptions();
        }

        private void _setupEffects()
        {
            // Only the high and low settings change the projector; any other quality value leaves
            // it as authored.
            SSTP.GraphicsSettingsData.FXQuality effectsQuality = LocalSettings.GraphicsData.fxQlty;
            switch (effectsQuality)
            {
                case GraphicsData.FXQuality.high:
                {
                    Projector p = GetComponentInChildren<Projector>();
                    if (p)
                    {
                        p.enabled = true;
                    }
                    break;
                }
                case GraphicsData.FXQuality.low:
                {
                    Projector p = GetComponentInChildren<Projector>();
                    if (p)
                    {
                        p.enabled = false;
                    }
                    break;
                }
            }
        }

        private void _updateRenderOptions()
        {
            // While debug render options are on, each frame switches the projector, status visual,
            // mesh, Animator and AnimInst to match their debug flags, each only if it is found.
            if (DebugCommands.EnableRenderOptions)
            {
                Projector p = GetComponentInChildren<Projector>();
                if (p)
                {
                    p.enabled = DebugCommands.IceGolemProjector;
                }
                StatusEffectAreaVisual v = GetComponentInChildren<StatusEffectAreaVisual>();
                if (v)
                {
                    v.gameObject.SetActive(DebugCommands.IceGolemStatusEffect);
                }
                SkinnedMeshRenderer m = GetComponentInChildren<SkinnedMeshRenderer>();
                if (m)
                {
                    m.enabled = DebugCommands.IceGolemMesh;
                }
                Animator a = GetComponent<Animator>();
                if (a)
                {
                    a.enabled = DebugCommands.IceGolemAnimator;
                }
                AnimInst ainst = GetComponent<AnimInst>();
                if (ainst)
                {
                    ainst.enabled = DebugCommands.IceGolemAnimator;
                }
            }
        }

        public void OnProjectileReleased()
        {
            PlayAudioHook(Audio.UnitAudioPlayer.Hook.ArcherRelease);
        }

        public override void EventTriggered(string eventName)
        {
            // Calling base keeps projectileReleased handling working alongside deathShatter.
            base.EventTriggered(eventName);

            if (eventName == "deathShatter")
            {
                // Gibs spawn at the golem's position and rotation and persist across scene loads;
                // the renderer then hides the unit, and the area is ended if it is bound.
                DontDestroyOnLoad(Instantiate(DeathGibs, GetPos(), GetRotation()));
                Renderer.HideUnit();
                
                if (m_statusEffectArea != null)
                {
                    m_statusEffectArea.End();
                }
            }
        }

        #region private functions
        /// <summary>
        /// Works like the base release except that the hit callback is OnProjectileHit, which
        /// places a status-effect area, and the fired projectile is not stored in
        /// m_firedProjectile. A flying target turns on both tracking arguments; otherwise
        /// m_forceTrackTarget alone can set the first.
        /// </summary>
        protected override void _releaseProjectile()
        {
            m_firing = false;
            m_fireTheCannons = false;
            bool trackTarget = false;
            if (m_target && m_target.CurrentKeywordStats.Flying)
            {
                trackTarget = true;
            }

            ProjectileManager.Instance.FireProjectile(GetProjectileLaunchPoint(), m_attackParam.Position, m_attackParam.Time, m_target ? m_target.NetId : -1,
                OnProjectileHit , ProjectilePrefab.name, OverriteProjectileMat ? Renderer.GetSharedMaterial() : null, trackTarget || m_forceTrackTarget, trackTarget);
        }

        private void _handleSFXSetup()
        {
            // The broken spike prefab comes from the runtime performance config. Each spike is
            // spawned unless debug render options are on and its flag is off.
            RuntimePerformanceConfigs.Config cfg = SingletonScriptableObject<RuntimePerformanceConfigs>.Instance.GetConfig();
            // Set up the vfx and sfx.
            if (!DebugCommands.EnableRenderOptions || DebugCommands.IceGolemSpike)
            {
                m_unbrokenIceSpike = Instantiate(UnbrokenIceSpike, transform);
            }
            if (!DebugCommands.EnableRenderOptions || DebugCommands.IceGolemGibs)
            {
                GameObject iceSpikeBroken = cfg.IceGolemBrokenSpike;
                m_brokenIceSpike = Instantiate(iceSpikeBroken, GetPos(), GetRotation());
                DontDestroyOnLoad(m_brokenIceSpike);
            }
            // With debug render options on, the broken spike loses its first particle system, its
            // colliders or its shrinking behaviour, according to the matching flags.
            if (DebugCommands.EnableRenderOptions && m_brokenIceSpike)
            {
                if (!DebugCommands.IceGolemGibParticles)
                {
                    Destroy(m_brokenIceSpike.GetComponentInChildren<ParticleSystem>());
                }
                if (!DebugCommands.IceGolemGibColliders)
                {
                    Collider[] cols = m_brokenIceSpike.GetComponentsInChildren<Collider>();
                    foreach (Collider c in cols)
                    {
                        Destroy(c);
                    }
                }
                if (!DebugCommands.IceGolemShrinkGibs)
                {
                    GibExploder g = m_brokenIceSpike.GetComponent<GibExploder>();
                    // Expects a GibExploder on the broken spike. Each gib stops resizing and loses
                    // its ScaleOverTime, then any ScaleOverTime left on child objects is removed
                    // as well.
                    for (int i = 0; i < g.GibList.Count; i++)
                    {
                        Gib gib = g.GibList[i];
                        gib.ResizeGib = false;
                        Destroy(gib.GetComponent<ScaleOverTime>());
                    }
                    ScaleOverTime[] scalers = m_brokenIceSpike.GetComponentsInChildren<ScaleOverTime>();
                    foreach (ScaleOverTime s in scalers)
                    {
                        Destroy(s);
                    }
                }
            }

            // When the golem's own ScaleOverTime finishes, _resizeDoneCallback swaps the spikes
            // and unfreezes the animation; without that component, nothing in this class unfreezes
            // it.
            ScaleOverTime iceGolemScaler = GetComponent<ScaleOverTime>();
            if (iceGolemScaler)
            {
                iceGolemScaler.AddHandler(new ScaleOverTime.DoneResizing(_resizeDoneCallback));
            }

            // Freeze the animation.
            Renderer.Freeze(true);
            Renderer.AddAnimEventListener("deathShatter", this);
        }

        private void _resizeDoneCallback()
        {
            Renderer.Freeze(false);
            if (m_unbrokenIceSpike)
            {
                m_unbrokenIceSpike.SetActive(false);
            }
            if (m_brokenIceSpike)
            {
                m_brokenIceSpike.SetActive(true);
            }
        }

        protected override void _onSpawned()
        {
            base._onSpawned();

            // Radius is tethered to status effect.
            m_statusEffectArea = GetComponent<StatusEffectArea>();
            if (m_statusEffectArea != null)
            {
                // The radius starts at RadiusIncreaseMin, and Update grows it toward
                // RadiusIncreaseMax.
                m_statusEffectArea.Radius = CurrentBattleStats.RadiusIncreaseMin;
                m_statusEffectArea.SetOpponentGod(OwnerGod.GetOpponent());
                m_statusEffectArea.SetSourceEntityType(GetEntityType());
            }
        }
        #endregion
    }
}
