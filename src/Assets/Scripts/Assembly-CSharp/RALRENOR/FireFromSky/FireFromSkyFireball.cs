/*
 * Turns a fireball's first collision into its impact: it notifies the spell and stops the audio
 * event, then shakes the camera and spawns an explosion at the first contact point. It then raises
 * the manager's spell event with the cached radius and destroys the fireball. SetFireFromSkySpell
 * must run before any collision so the spell and radius are set.
 */
using RALRENOR;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR
{
    public class FireFromSkyFireball : MonoBehaviour
    {
        public Explosion ExplosionPrefab;
        public float CameraShakeDuration = 2f;
        public float CameraShakeStrength = 3f;
        public AudioSource AudioSource;
        public AK.Wwise.Event AudioEvent;

        private FireFromSkySpell m_spell;
        private bool m_hasExploded;
        private float m_explosionRadius;

        public void OnCollisionEnter(Collision collision)
        {
            // The flag is set before any work, so later collisions of the same object do nothing.
            if (!m_hasExploded)
            {
                m_hasExploded = true;
                try
                {
                    m_spell.OnFireballHit();
                    AudioEvent.Stop(gameObject);
                }
                finally
                {
                    // This block runs even if the spell callback or audio stop throws, so the
                    // explosion, spell event and Destroy still happen before the exception
                    // continues up.
                    if (ExplosionPrefab != null)
                    {
                        CameraShaker.Instance.Shake(CameraShakeDuration, CameraShakeStrength);
                        var contact = collision.contacts[0];
                        ExplosionManager.Instance.TriggerLocalExplosion(ExplosionPrefab.name, contact.point);
                    }
                
                    SingletonBehaviour<FireFromSkyManager>.Instance.TriggerSpell(transform.position, m_explosionRadius);
                    Destroy(gameObject);
                }
            }
        }

        public void SetFireFromSkySpell(FireFromSkySpell spell)
        {
            m_spell = spell;
            // The radius is read once here and used at impact.
            m_explosionRadius = spell.SpellBattleStats.Radius;
        }
    }
}
