/*
 * Sets up a channeling unit that heads to and idles by a friendly flag tower, follows attacking
 * allies, and channels a beam attack at units. Awake builds the goals, hands the beam visuals to
 * the attack goal and registers for two animation events. EventTriggered spawns death particles on
 * deathOccurred and launches gibs on the other event. _canAttack filters which units it engages,
 * and _isValidTarget keeps the channeled target alive and in range.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units
{
    public class Lich : ChannelingUnit, IAnimEventListener
    {
        public Transform ParticleAttractPoint;
        public string AnimInstParticleAttractPoint;
        public float MaxBeamHeight = 0.6f;
        public float CatchUpSpeed = 0.5f;
        public float LifetimeAfterDeath = 8.0f;
        public float GibExplosion = 1.0f;
        public ArcReactor_Arc LichBeam;
        public AnimationCurve BeamCurve;
        public ParticleSystem LichDeath;
        public Transform DeathSpawnLocation;

        #region public functions
        /// <summary>
        /// The beam origin is the animation-instance bone named AnimInstParticleAttractPoint when
        /// the renderer is a BasicUnitRenderer using anim instances; otherwise it is the
        /// ParticleAttractPoint transform.
        /// </summary>
        public override Vector3 GetBonePositionForArc()
        {
            var renderer = Renderer as BasicUnitRenderer;
            if (renderer != null && !renderer.DontUseAnimInstance)
            {
                return renderer.GetBonePositionFromAnimInst(AnimInstParticleAttractPoint);
            }
            return ParticleAttractPoint.position;
        }

        public override void Awake()
        {
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }

            base.Awake();
            _setType(EntityType.Lich);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, LifetimeAfterDeath));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new HeadToFriendlyTowerGoal(this, EntityType.FlagTower));
            m_goalSelector.AddGoal(new IdleByTowerGoal(this, EntityType.FlagTower));
            m_goalSelector.AddGoal(new FollowAttackingUnitGoal(this));
            m_goalSelector.AddGoal(new IdleByFriendlyAttackingUnitGoal(this));
            m_goalSelector.AddGoal(new EngageUnitGoal(this, _canAttack));
            ChanneledAttackEntityGoal attackGoal = new ChanneledAttackEntityGoal(this, EntityType.Unit,
                                                                                new LichChannelingVisuals(LichBeam, BeamCurve, MaxBeamHeight, CatchUpSpeed, _isValidTarget));
            m_goalSelector.AddGoal(attackGoal);
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));

            // Only non-master clients keep the attack goal's visuals in m_visualsInstance.
            if (!PhotonNetwork.isMasterClient)
            {
                m_visualsInstance = attackGoal.GetVisuals();
            }

            // Setup listeners for gibbing on death and triggering death effect.
            Renderer.AddAnimEventListener("deathOccurred", this);
            Renderer.AddAnimEventListener("gibLich", this);
        }

        public void EventTriggered(string eventName)
        {
            if (eventName == "deathOccurred")
            {
                // The particles are parented to the Lich and then moved to DeathSpawnLocation; the
                // return means no gibs are launched for this event.
                ParticleSystem lichDeathInstance = Instantiate(LichDeath, transform);
                lichDeathInstance.transform.position = DeathSpawnLocation.position;
                return;
            }

            // Any other event name reaches this line; of the two registered names, that is
            // gibLich.
            _launchGibs(GibExplosion, 0.5f, GetPos());
        }
        #endregion

        #region private functions
        protected bool _canAttack(Entity entity)
        {
            // The cast to Unit means entity must be a Unit. Units that ignore projectiles, are
            // untargetable by projectiles or are flying are not engaged.
            return !((Unit)entity).CurrentKeywordStats.IgnoreProjectiles &&
                    !entity.CurrentKeywordStats.UntargetableByProjectiles &&
                    !entity.CurrentKeywordStats.Flying;
        }

        private bool _isValidTarget(Entity entity)
        {
            // Distance is measured on the XZ plane only, so height is ignored; a destroyed entity
            // or one beyond DamageRadius fails.
            return !entity.IsDestroyed() && MathUtil.WithinDistanceXZ(entity.GetPos(), GetPos(), CurrentBattleStats.DamageRadius);
        }

        #endregion
    }
}
