/*
 * A projectile tower whose void particle effect runs between shots. The effect is enabled on
 * reset, stopped when the fire animation starts, re-enabled and played when it ends, and stopped
 * when the tower is destroyed.
 */
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR
{
    public class RiftBombard : ProjectileTower
    {
        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.RiftBombard);
        }

        public override void OnReset(bool reincarnated)
        {
            base.OnReset(reincarnated);
            VoidEffect.gameObject.SetActive(true);
        }

        public override void OnFireAnimationEnd()
        {
            base.OnFireAnimationEnd();

            VoidEffect.gameObject.SetActive(true);
            VoidEffect.Play();
        }

        public override void OnFireAnimationStart()
        {
            base.OnFireAnimationStart();

            VoidEffect.Stop();
        }


        protected override void _switchToDestroyedState()
        {
            base._switchToDestroyedState();

            VoidEffect.Stop();
        }

        public ParticleSystem VoidEffect;
    }
}
