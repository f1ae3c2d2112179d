/*
 * Projectile visual that caches its own TrailRenderer and ParticleSystem on the first BeginVisual,
 * then enables the trail and plays the particles. ResetVisual clears the trail, and EndVisual
 * stops the particles. Each component is optional, and each step is skipped when its component is
 * missing.
 */
using UnityEngine;

namespace RALRENOR.Projectiles
{
	public class CoffinVisual : ProjectileVisual
	{
		private Projectile m_parent;
		private TrailRenderer m_trail;
		private ParticleSystem m_particles;

		public float EndTime = 1f;

		public override void BeginVisual( Projectile parent )
		{
			m_parent = parent;

			// The lookup repeats only while nothing has been found, so later calls reuse the
			// cached component.
			if ( !m_trail )
				m_trail = GetComponent<TrailRenderer>();
			if ( !m_particles )
				m_particles = GetComponent<ParticleSystem>();

			if ( m_trail )
				m_trail.enabled = true;
			if ( m_particles )
				m_particles.Play();
		}

		public override void ResetVisual()
		{
			if ( m_trail )
				m_trail.Clear();
		}

		public override void UpdateVisual( float deltaTime )
		{

		}

		public override void EndVisual()
		{
			if ( m_particles )
				m_particles.Stop();
		}
	}
}
