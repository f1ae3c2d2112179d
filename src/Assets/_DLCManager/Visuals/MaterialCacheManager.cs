using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares one copy of a material per (material, key) pair, e.g. one tinted material per team colour,
/// instead of one instance per renderer.
/// </summary>
public class MaterialCacheManager : SingletonBehaviour<MaterialCacheManager>
{
	private readonly Dictionary<Material, Dictionary<string, Material>> m_cache = new Dictionary<Material, Dictionary<string, Material>>();
	private readonly Dictionary<Material, Material> m_originals = new Dictionary<Material, Material>();

	/// <summary>
	/// The copy of <paramref name="material"/> kept for <paramref name="key"/>; made on first use.
	/// A material that is itself a cached copy is looked up by its original.
	/// </summary>
	public Material GetCachedMaterial(Material material, string key)
	{
		if (material == null)
		{
			return null;
		}

		Material original;
		if (m_originals.TryGetValue(material, out original) && original != null)
		{
			material = original;
		}

		if (key == null)
		{
			key = "";
		}

		Dictionary<string, Material> byKey;
		if (!m_cache.TryGetValue(material, out byKey))
		{
			byKey = new Dictionary<string, Material>();
			m_cache[material] = byKey;
		}

		Material cached;
		if (!byKey.TryGetValue(key, out cached) || cached == null)
		{
			cached = new Material(material);
			cached.name = material.name + " (" + key + ")";
			byKey[key] = cached;
			m_originals[cached] = material;
		}
		return cached;
	}

	public void CacheMaterialOnRenderer(Renderer renderer, string key)
	{
		if (renderer == null)
		{
			return;
		}

		Material[] materials = renderer.sharedMaterials;
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i] = GetCachedMaterial(materials[i], key);
		}
		renderer.sharedMaterials = materials;
	}

	public void CacheMaterialOnRenderers(IEnumerable<Renderer> renderers, string key)
	{
		if (renderers == null)
		{
			return;
		}
		foreach (Renderer renderer in renderers)
		{
			CacheMaterialOnRenderer(renderer, key);
		}
	}

	public void CacheMaterialOnObject(GameObject go, string key)
	{
		if (go == null)
		{
			return;
		}
		CacheMaterialOnRenderers(go.GetComponentsInChildren<Renderer>(true), key);
	}

	public override void OnDestroy()
	{
		foreach (Material cached in m_originals.Keys)
		{
			if (cached != null)
			{
				Destroy(cached);
			}
		}
		m_originals.Clear();
		m_cache.Clear();
		base.OnDestroy();
	}
}
