/*
 * Swaps each renderer's shared materials for fresh copies and remembers the originals, so callers
 * can change the copies freely. RestoreSharedMatMaterial then puts the originals back and destroys
 * every copy. m_renderers and m_sharedMaterials are matched by index, while m_instances holds all
 * copies in one flat list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives renderers temporary material instances (for fades, flashes, highlights and shields), so that
/// changing them does not touch the shared materials, then puts the shared materials back.
/// </summary>
public class MaterialSwapper
{
	private readonly List<Renderer> m_renderers = new List<Renderer>();
	/// <summary>
	/// Entry i holds the original materials of renderer i in m_renderers, which
	/// RestoreSharedMatMaterial writes back.
	/// </summary>
	private readonly List<Material[]> m_sharedMaterials = new List<Material[]>();
	private readonly List<Material> m_instances = new List<Material>();
	private bool m_isInstanced;

	public bool IsInstanced { get { return m_isInstanced; } }

	public void SetMaterialInstance(Renderer renderer)
	{
		m_isInstanced = true;
		// A renderer that was already swapped is skipped, so its saved originals are not
		// overwritten by the copies it now carries.
		if (renderer == null || m_renderers.Contains(renderer))
		{
			return;
		}

		Material[] shared = renderer.sharedMaterials;
		Material[] instances = new Material[shared.Length];
		for (int i = 0; i < shared.Length; i++)
		{
			// Null slots stay null in the copy array, so slot indices still line up with the
			// originals.
			if (shared[i] != null)
			{
				instances[i] = new Material(shared[i]);
				instances[i].name = shared[i].name + " (Instance)";
				m_instances.Add(instances[i]);
			}
		}

		m_renderers.Add(renderer);
		m_sharedMaterials.Add(shared);
		renderer.sharedMaterials = instances;
	}

	public void SetMaterialInstance(IEnumerable<Renderer> renderers)
	{
		m_isInstanced = true;
		if (renderers == null)
		{
			return;
		}
		foreach (Renderer renderer in renderers)
		{
			SetMaterialInstance(renderer);
		}
	}

	public void RestoreSharedMatMaterial()
	{
		for (int i = 0; i < m_renderers.Count; i++)
		{
			if (m_renderers[i] != null)
			{
				m_renderers[i].sharedMaterials = m_sharedMaterials[i];
			}
		}

		for (int i = 0; i < m_instances.Count; i++)
		{
			if (m_instances[i] != null)
			{
				Object.Destroy(m_instances[i]);
			}
		}

		m_renderers.Clear();
		m_sharedMaterials.Clear();
		m_instances.Clear();
		m_isInstanced = false;
	}
}
