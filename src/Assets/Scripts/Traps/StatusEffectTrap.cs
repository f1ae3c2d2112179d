/*
 * Applies one configured status effect to every enemy unit in range when the trap fires. Awake
 * instantiates the effect under the trap and fills its stats from the battle stats, and
 * _onTriggeredServer hands that same instance to each unit it reaches.
 */
namespace RALRENOR
{
    using RALRENOR.Entities;
    using UnityEngine;

    public class StatusEffectTrap : Trap
    {
        public StatusEffect StatusEffectToApply;
        protected StatusEffect m_statusEffectInstance;

        public override void Awake()
        {
            base.Awake();

            StatusEffect.StatusEffectStats stats = new StatusEffect.StatusEffectStats();
            stats.ManaToRestore = CurrentBattleStats.ManaPerUnit;
            stats.Duration = CurrentBattleStats.StatusEffectDuration;

            // Needs StatusEffectToApply to be set. The stats are built first so that
            // SetFriendlyStatusStats receives the mana and duration.
            m_statusEffectInstance = Instantiate( StatusEffectToApply, transform );
            m_statusEffectInstance.SetFriendlyStatusStats( stats );
        }

        protected override void _onTriggeredServer()
        {
            base._onTriggeredServer();

            EntityManager.Instance.MapEntitiesOfGodWithinRange( OwnerGod.GetOpponent(), GetPos(), m_radius, ( Entity entity ) =>
            {
                entity.AddStatusEffect( m_statusEffectInstance, EntityType.ManaCatalystTrap );
            }, EntityType.Unit, _unitTrapFilter );
        }
    }
}
