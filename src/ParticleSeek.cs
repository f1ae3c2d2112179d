/*
 * Pulls every live particle of the sibling ParticleSystem toward a target at Force units per
 * second, and destroys its GameObject once the system is no longer alive. Each frame it copies the
 * particles out and converts each position to world space to aim. It then converts the step back
 * into the system's simulation space and writes the array back.
 */
using UnityEngine;

public class ParticleSeek : MonoBehaviour
{
	public float Force=10f;
	public Transform m_target;
	private ParticleSystem m_ps;
	/// <summary>
	/// Kept across particles and frames, so with no target the last computed direction is reused;
	/// it starts as zero.
	/// </summary>
	private Vector3 m_directionToTarget;

	public void Start(){
		m_ps = GetComponent<ParticleSystem>();
	}

	public void Update(){
		ParticleSystem.Particle[] ps = new ParticleSystem.Particle[m_ps.particleCount];

		m_ps.GetParticles(ps);
		for (int i = 0; i < ps.Length; ++i)
		{
			ParticleSystem.Particle p = ps[i];

			Vector3 pos;
			if (m_ps.main.simulationSpace == ParticleSystemSimulationSpace.Local) {
				pos = transform.TransformPoint (p.position);
			} else if (m_ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom) {
				pos = m_ps.main.customSimulationSpace.TransformPoint (p.position);
			} else {
				pos = p.position;
			}

            if(m_target != null) {
                m_directionToTarget = (m_target.position- pos).normalized;
            }

			Vector3 deltaPos = m_directionToTarget * Force * Time.deltaTime;
			if (m_ps.main.simulationSpace == ParticleSystemSimulationSpace.Local) {
				// InverseTransformVector ignores position, which suits a displacement.
				deltaPos = transform.InverseTransformVector (deltaPos);
			} else if (m_ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom) {
				deltaPos = m_ps.main.customSimulationSpace.InverseTransformVector (deltaPos);
			}
			
			p.position += deltaPos;
            ps[i] = p;

        }

        m_ps.SetParticles(ps, ps.Length);

		if (!m_ps.IsAlive ()) {
			GameObject.Destroy (gameObject);
		}
	}

	public void SetTarget(Transform target) {
		m_target = target;
	}
}
