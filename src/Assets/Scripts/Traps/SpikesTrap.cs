/*
 * Damages every enemy unit inside the trap's collider bounds with an upward knock when fired, and
 * drives the unleash and reset animations through Animator triggers. The reset only finishes once
 * _unleashOver runs.
 */
namespace RALRENOR
{
    using RALRENOR.Entities;
    using RALRENOR.Units;

    using UnityEngine;

    public class SpikesTrap : Trap
    {
        public float           UpwardForce = 2000f;
        private Animator       m_animator;
        private Bounds m_bounds;

        public override void Awake()
        {
            base.Awake();

            _setType( EntityType.SpikesTrap );
            // Bounds are read once in Awake, so they keep the world-space box the collider had at
            // that time.
            m_bounds = GetComponent< Collider >().bounds;
            m_animator = GetComponent< Animator >();
        }

        protected override void _onTriggeredServer()
        {
            God opponent = OwnerGod.GetOpponent();

	        EntityManager.Instance.MapEntitiesOfGodWithinBounds( opponent, m_bounds, ( Entity entity ) =>
	        {
		        float damage = CurrentBattleStats.UnitAttackStrengthMax;
		        // The explosion range is a quarter of the damage, so 40 damage gives a range of
		        // 10. The null filter means group-spawning units are hit too.
		        entity.TakeDamage( OwnerGod, m_bounds.center, damage, DealsExplosive(), damage / 4f, UpwardForce );
	        }, EntityType.Unit, null );
        }

        protected override void _onTriggeredClient()
        {
            base._onTriggeredClient();
            m_animator.SetTrigger( "Unleash" );
        }

        protected override void _onResetClient()
        {
            m_animator.SetTrigger( "Reset" );
        }

        void _unleashOver()
        {
            _onTrapResetFinished();
        }
    }
}
