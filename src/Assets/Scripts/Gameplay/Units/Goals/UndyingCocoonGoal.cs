/*
 * Drives the Undying Horror's cocoon cycle through four states. In Divebombing, Begin hides the
 * horror and spawns a falling body aimed at a random navmesh spot. When the body lands, the cocoon
 * appears there, the horror is placed on it with cocoon health, and nearby non-flying opposing
 * units take area damage. In Idle, unfrozen time accumulates until RespawnTime, then the cocoon
 * hatches. The cocoon's Hatched callback then restores health and shows the horror, which rises
 * with decelerating speed until the goal reaches Hatched and stops being usable. End restores max
 * health, flying and pathing.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;
using Sirenix.OdinInspector;
using RALRENOR.Units.Renderers;
using RALRENOR.Pathfinding;
using RALRENOR.OptNet;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Very specialized goal for coordinating between multiple objects in the Undying Horror's lifecycle - cocooning, cocoon hatching, body catching, reviving
    /// </summary>
    public class UndyingCocoonGoal : BaseUnitGoal
    {
        const float LANDING_RADIUS_INITIAL = 0.5f;
        const float LANDING_RADIUS_STEP = 0.3f;
        /// <summary>
        /// Landing search radii grow from 0.5 by 0.3 per attempt, for at most ten attempts, up to
        /// 3.2.
        /// </summary>
        const int MAX_ATTEMPTS = 10;
        const float HATCH_TIME = 10;

        /// <summary>
        /// Uses -1 to mean unset; the first constructor fills it in once.
        /// </summary>
        private static int s_spawnHash = -1;
        private enum HatchingStates
        {
            Divebombing,
            Idle,
            Hatching,
            Hatched
        }

        private UndyingHorror m_undyingHorror;
        private UndyingHorrorBody m_horrorBodyPrefab;
        private UndyingHorrorCocoon m_horrorCocoon;
        private float m_risingSpeed = 1;
        private float m_riseDeceleration = 1;
        private Vector3 m_landingLocation;
        private ParticleSystem m_risingDripSystem;

        private int m_currentTry;
        private float m_currTime;
        private float m_currentRisingSpeed;
        /// <summary>
        /// Max health saved at Begin, because _bodyLanded replaces it with cocoon health.
        /// </summary>
        private float m_undyingHorrorMaxHealth;
        private HatchingStates m_hatchingState;

        public UndyingCocoonGoal(UndyingHorror horror, UndyingHorrorBody undyingBody, UndyingHorrorCocoon cocoonInstance, float risingSpeed, float risingDeceleration, ParticleSystem RisingDripEffect) : base(horror, false)
        {
            m_undyingHorror = horror;
            m_currTime = 0;
            m_horrorBodyPrefab = undyingBody;
            m_horrorCocoon = cocoonInstance;
            if (s_spawnHash == -1)
            {
                s_spawnHash = 1372578019;
            }
            m_risingSpeed = risingSpeed;
            m_currentRisingSpeed = m_risingSpeed;
            m_riseDeceleration = risingDeceleration;
            m_risingDripSystem = RisingDripEffect;
        }

        public override bool CanBegin()
        {
            return base.CanBegin() && m_undyingHorror.IsCocooned();
        }

        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            // The horror is hidden and pathing disabled while the separate body object falls.
            m_unit.Renderer.HideUnit();
            m_unit.Renderer.HideHealthBar();
            m_unit.PathDisable();

            m_landingLocation = _getLandingPos();
            // The body object calls _bodyLanded when it reaches m_landingLocation.
            var horrorBody = Object.Instantiate(m_horrorBodyPrefab, m_unit.GetPos(), m_unit.GetRotation());
            AkSoundEngine.PostEvent("Stop_Undying_Horror_Wings_Flap_Loop", m_undyingHorror.gameObject);
            
            m_hatchingState = HatchingStates.Divebombing;
            m_currentRisingSpeed = m_risingSpeed;
            horrorBody.SetLandedCallback(_bodyLanded);
            horrorBody.SetLandingPosition(m_landingLocation);

            // Sends the landing location to other peers.
            m_undyingHorror.RPCSpawnBody(m_landingLocation);
            m_undyingHorror.DripEffect.gameObject.SetActive(false);

            horrorBody.SetColor(m_undyingHorror.OwnerGod.GetColor());

            // Subscribes to the cocoon's state changes; End removes this delegate.
            m_horrorCocoon.AddLifecycleDelegate(_cocoonLifecycleUpdate);

            m_undyingHorrorMaxHealth = m_undyingHorror.CurrentBattleStats.MaxHealth;

            // Flying stays off for the whole cocoon cycle and is turned back on in End.
            m_undyingHorror.CurrentKeywordStats.Flying = false;

            // Resets the attempt counter after the landing search, so the next Begin gets all ten
            // attempts.
            m_currentTry = 0;
        }

        public override void End()
        {
            base.End();
            m_unit.PathEnable();
            m_currTime = 0f;
            m_horrorCocoon.RemoveLifecycleDelegate(_cocoonLifecycleUpdate);

            // If the goal ends before hatching finishes, the cocoon object is destroyed.
            if(m_hatchingState != HatchingStates.Hatched && m_horrorCocoon)
            {
                Object.Destroy(m_horrorCocoon.gameObject);
            }

            m_undyingHorror.CurrentBattleStats.MaxHealth = m_undyingHorrorMaxHealth;

            m_undyingHorror.CurrentKeywordStats.Flying = true;
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && m_hatchingState != HatchingStates.Hatched;
        }

        public override void Update(float delta)
        {
            switch (m_hatchingState)
            {
                case HatchingStates.Idle:
                    // Time does not accumulate while the horror is frozen.
                    if (!m_undyingHorror.IsFrozen())
                        m_currTime += delta;

                    // The state changes only once the cocoon reports Hatched through
                    // _cocoonLifecycleUpdate.
                    if(m_currTime >= m_undyingHorror.CurrentBattleStats.RespawnTime)
                    {
                        m_horrorCocoon.Hatch();
                        m_undyingHorror.RPCHatchCocoon();
                    }

                    break;
                case HatchingStates.Hatching:
                    Vector3 pos = m_undyingHorror.GetPos();
                    // Speed shrinks in FixedUpate. With speed 1 and deceleration 1, the horror
                    // rises about 0.5 units over about one second before reaching Hatched.
                    pos.y += m_currentRisingSpeed * delta;
                    if(m_currentRisingSpeed <= 0)
                    {
                        m_hatchingState = HatchingStates.Hatched;
                    }
                    m_undyingHorror.transform.position = pos;

                    break;
                default:
                    break;
            }
        }

        private void _cocoonLifecycleUpdate(UndyingHorrorCocoon.CocoonStates state)
        {
            // On hatch, the horror is shown again at its saved max health and starts rising.
            if (state == UndyingHorrorCocoon.CocoonStates.Hatched)
            {
                m_hatchingState = HatchingStates.Hatching;
                AkSoundEngine.PostEvent("Play_Undying_Horror_Wings_Flap_Loop", m_undyingHorror.gameObject);
                AkSoundEngine.PostEvent("Stop_Undying_Horror_Heartbeat_Loop", m_undyingHorror.gameObject);
                m_undyingHorror.Renderer.ShowUnit();
                m_undyingHorror.DripEffect.gameObject.SetActive(true);
                m_undyingHorror.CurrentBattleStats.MaxHealth = m_undyingHorrorMaxHealth;
                m_undyingHorror.Health = m_undyingHorrorMaxHealth;
                m_undyingHorror.Renderer.SetAnim(s_spawnHash, 1f, shouldForce: false);
                m_undyingHorror.SetCocooned(false);
                m_currTime = 0f;
                m_risingDripSystem.Play();
            }
        }

        public override void FixedUpate(float fixedDelta)
        {
            base.FixedUpate(fixedDelta);
            if (m_hatchingState == HatchingStates.Hatching)
            {
                // Deceleration is applied per fixed step, and Update checks for speed at or below
                // zero.
                m_currentRisingSpeed += fixedDelta * -m_riseDeceleration;
            }
        }

        private void _bodyLanded()
        {
            // The cocoon spawns where the body landed, and the horror is moved onto it.
            m_horrorCocoon.transform.position = m_landingLocation;
            m_horrorCocoon.Spawn();
            AkSoundEngine.PostEvent("Play_Undying_Horror_Heartbeat_Loop", m_undyingHorror.gameObject);
            m_currTime = 0f;
            m_hatchingState = HatchingStates.Idle;
            // The horror becomes targetable and damageable while cocooned, with health set to
            // CocoonHealth.
            m_undyingHorror.CurrentKeywordStats.Untargetable = false;
            m_undyingHorror.Modifiers.Invulnerable = false;
            m_undyingHorror.CurrentKeywordStats.UntargetableByProjectiles = false;

            m_undyingHorror.transform.position = m_horrorCocoon.transform.position;
            m_undyingHorror.CurrentBattleStats.MaxHealth = m_undyingHorror.CurrentBattleStats.CocoonHealth;
            m_undyingHorror.Health = m_undyingHorror.CurrentBattleStats.MaxHealth;
            m_unit.Renderer.ShowHealthBar();
            // find all units for the the given god, and apply area damage and knockback 
            EntityManager.Instance.MapEntitiesOfGodWithinRange(m_undyingHorror.OwnerGod.GetOpponent(), m_landingLocation, m_undyingHorror.CurrentBattleStats.SecondaryAttackRadius, _dealDamage, EntityType.Unit, (entity) => _validEntity(entity));
        }

        protected override void _dealDamage(Entity entity)
        {
            // Explosive damage of SecondaryAttackStrength, centred on the landing spot.
            entity.TakeDamage(m_undyingHorror.OwnerGod, m_landingLocation, m_undyingHorror.CurrentBattleStats.SecondaryAttackStrength, true, m_unit.CurrentBattleStats.SecondaryAttackRadius, m_unit.CurrentBattleStats.ExplosiveForce);
        }

        private bool _validEntity(Entity entity)
        {
            return !entity.CurrentKeywordStats.Flying;
        }

        private Vector3 _getLandingPos()
        {
            Vector3? position = null;
            float radius = LANDING_RADIUS_INITIAL;

            // Tries radii of 0.5, 0.8, 1.1 and so on until a navmesh spot is found or ten attempts
            // are used.
            while (!position.HasValue && m_currentTry < MAX_ATTEMPTS)
            {
                position = EntityUtil.RandomSpotOnNavMesh(m_unit.GetPos(), radius);
                radius += LANDING_RADIUS_STEP;
                m_currentTry++;
            }

            if (!position.HasValue)
            {
                // When every attempt fails, the world origin is used.
                position = Vector3.zero;
            }

            return position.Value;
        }
    }
}
