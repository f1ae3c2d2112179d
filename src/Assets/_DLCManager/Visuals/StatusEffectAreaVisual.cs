/*
 * Drives the visual for a status-effect area. Each frame it scales itself to the area's diameter,
 * fades a mesh material and a projector material through an "_Alpha" value during a start window
 * and an end window, and pins its rotation to the one captured at start. BeginVisual sets up the
 * fade-in and the projector. UpdateVisual advances the active fade and the size. EndVisual
 * switches to the fade-out, which takes priority in UpdateVisual from then on.
 */
using UnityEngine;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Units;

public class StatusEffectAreaVisual : StatusEffectVisual
{
	public float StartTime;
	
	public float EndTime;

	const float PROJECTOR_OFFSET = 1.12f;

	private Quaternion m_startRot;

	private StatusEffect m_statusEffect;

	private StatusEffectArea m_statusEffectArea;

	private Projector m_proj;

	private Material m_mat;

	private bool m_isStarting;

	private bool m_isEnding;

	private float m_time;

	MaterialSwapper m_swapper;

	public override void BeginVisual( Entity entity, StatusEffect parent, StatusEffectArea area = null )
	{
        m_statusEffect = parent;
        m_statusEffectArea = area;

        m_swapper = new MaterialSwapper();

        // With StartTime 0 there is no fade-in, and the mesh material's alpha is left as it is.
        if (StartTime > 0)
		{
			m_isStarting = true;
			m_time = StartTime;
		}

		// The area's rotation is preferred over the parent's; LateUpdate reapplies whichever was
		// captured.
		if (area != null)
		{
			m_startRot = area.transform.rotation;
		}
		else if (parent != null)
		{
			m_startRot = parent.transform.rotation;
		}

		if (m_statusEffectArea != null)
		{
			// Scale is the diameter, so a radius of 3 gives a uniform scale of 6.
			float newScale = m_statusEffectArea.Radius * 2;
			transform.localScale = new Vector3(newScale, newScale, newScale);

			MeshRenderer mr = GetComponent<MeshRenderer>();
			if (mr != null)
			{
                m_swapper.SetMaterialInstance(mr);
                m_mat = mr.sharedMaterial;
			}

			m_proj = GetComponentInChildren<Projector>();
			if (m_proj != null)
			{
                // Instantiate makes a copy of the projector material, so setting its _Alpha does
                // not change other projectors that share the asset. The size starts at 0 and is
                // set in UpdateVisual.
                m_proj.material = Instantiate(m_proj.material);
                m_proj.material.SetFloat("_Alpha", 1f);
				m_proj.orthographicSize = 0;
			}
		}
	}

	public override void UpdateVisual( float deltaTime, Entity entity )
	{
		// Fade-out is checked first, so once EndVisual has run it overrides any unfinished
		// fade-in. With EndTime 2, after 0.5 s m_time is 1.5 and alpha is 0.75. It stops at 0
		// because of the Max.
		if (m_isEnding && EndTime > 0)
		{
			m_time -= deltaTime;
			float alpha = Mathf.Max(0, m_time / EndTime);
			if (m_mat != null)
			{
				m_mat.SetFloat("_Alpha", alpha);
			}

            if (m_proj != null)
            {
				m_proj.material.SetFloat("_Alpha", alpha);
			}
		}
		else if (m_isStarting && StartTime > 0)
		{
            m_time -= deltaTime;
			// Fade-in runs the other way: with StartTime 2, after 0.5 s m_time is 1.5, giving 1 −
			// 0.75 = 0.25. It reaches 1 when m_time hits 0.
			float alpha = 1 - Mathf.Max(0, m_time / StartTime);
			if (m_mat != null)
			{
				m_mat.SetFloat("_Alpha", alpha);
			}

            if (m_proj != null)
            {
                m_proj.material.SetFloat("_Alpha", alpha);
            }

            if (m_time <= 0)
			{
				m_isStarting = false;
			}
		}

		if (m_statusEffectArea != null)
		{
			float newScale = m_statusEffectArea.Radius * 2;
			transform.localScale = new Vector3(newScale, newScale, newScale);

			if (m_proj != null)
			{
				var localScale = this.transform.lossyScale.x;
				// lossyScale.x is the world size after the diameter scaling. The orthographic size
				// is half of that times PROJECTOR_OFFSET; for example, a world scale of 6 gives 3
				// × 1.12 = 3.36.
				m_proj.orthographicSize = (localScale / 2) * PROJECTOR_OFFSET;
			}
		}
	}

	// Keeps the starting rotation, undoing any rotation applied by the parent's animation.
	public void LateUpdate()
	{
		transform.rotation = m_startRot;
	}

	public override void EndVisual( Entity entity )
	{
		// The guard means repeated EndVisual calls do not restart the fade-out timer or stop the
		// particles again.
		if (m_isEnding == false)
		{
			m_isEnding = true;
			m_time = EndTime;
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				p.Stop();
			}

			// With EndTime 0, UpdateVisual runs no fade-out, so the projector is switched off here
			// straight away.
			if (EndTime == 0 && m_proj != null)
			{
				m_proj.enabled = false;
			}
		}
	}

	public override void SetVisualScale( float scale )
	{
	}
}
