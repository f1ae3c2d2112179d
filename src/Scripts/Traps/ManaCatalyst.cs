/*
 * Status-effect trap that, when triggered, spawns a scaled trigger effect and an explosion effect
 * at its position. This happens on both server and clients, and the server path also runs the base
 * trigger logic first.
 */
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR
{
    public class ManaCatalyst : StatusEffectTrap
    {
        public ParticleSystem TriggerEffect;
        public ParticleSystem ExplosionEffect;

        public override void Awake()
        {
            base.Awake();

            _setType( EntityType.ManaCatalystTrap );
        }

        protected override void _onTriggeredServer()
        {
            base._onTriggeredServer();

            _createTriggerEffects();
        }

        protected override void _onTriggeredClient()
        {
            _createTriggerEffects();
        }

        void _createTriggerEffects()
        {
            // The multiplier is twice UnitAttackMaxRange, which is the diameter. A range of 4
            // scales each axis of the prefab's own scale by 8.
            float multipler = CurrentBattleStats.UnitAttackMaxRange * 2; // This value is dependant on the size of the effect but making it/maintaining 1:1 scaling
            Component effectInstance = Instantiate( TriggerEffect, gameObject.transform.position, Quaternion.identity );
            Vector3 newScale = new Vector3( multipler, multipler, multipler );
            effectInstance.gameObject.transform.localScale = Vector3.Scale( effectInstance.gameObject.transform.localScale, newScale );
            // Activated explicitly, so the instance shows even if the prefab is saved inactive.
            effectInstance.gameObject.SetActive( true );

            ParticleSystem effect = Instantiate( ExplosionEffect, gameObject.transform.position, Quaternion.identity );
            effect.gameObject.SetActive( true );
        }

        protected override void _onResetClient()
        {
            base._onResetClient();
            // On the client, the reset is marked finished as soon as the base reset returns.
            _onTrapResetFinished();
        }
    }
}
