/*
 * Writes a float, colour or shader straight onto renderers' shared materials without copying them.
 * Every renderer using the same material sees the change unless its materials were first swapped
 * for copies, for example by MaterialSwapper. Null renderers, collections and material slots are
 * skipped.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets or reads one shader property (_Cutoff, _FinalDestination, _EffectValue, _Alpha, _FaceColor, …)
/// on every material of one or many renderers.
/// </summary>
public static class ShaderHelper
{
	public static void SetFloat(Renderer renderer, string property, float value)
	{
		if (renderer == null)
		{
			return;
		}
		// sharedMaterials, unlike materials, makes no per-renderer copies, so the value lands on
		// the material that all its users share.
		Material[] materials = renderer.sharedMaterials;
		for (int i = 0; i < materials.Length; i++)
		{
			if (materials[i] != null)
			{
				materials[i].SetFloat(property, value);
			}
		}
	}

	public static void SetFloat(IEnumerable<Renderer> renderers, string property, float value)
	{
		if (renderers == null)
		{
			return;
		}
		foreach (Renderer renderer in renderers)
		{
			SetFloat(renderer, property, value);
		}
	}

	public static void SetFloat(GameObject go, string property, float value)
	{
		if (go == null)
		{
			return;
		}
		// Passing true includes inactive children, so hidden parts get the value too.
		SetFloat(go.GetComponentsInChildren<Renderer>(true), property, value);
	}

	public static void SetColor(Renderer renderer, string property, Color color)
	{
		if (renderer == null)
		{
			return;
		}
		Material[] materials = renderer.sharedMaterials;
		for (int i = 0; i < materials.Length; i++)
		{
			if (materials[i] != null)
			{
				materials[i].SetColor(property, color);
			}
		}
	}

	/// <summary>The colour of the property on the renderer's first material; clear when it has none.</summary>
	public static Color GetColor(Renderer renderer, string property)
	{
		if (renderer == null || renderer.sharedMaterial == null)
		{
			return Color.clear;
		}
		return renderer.sharedMaterial.GetColor(property);
	}

	public static void SetShader(IEnumerable<Renderer> renderers, string shaderName)
	{
		// The shader is looked up once, before the loop; an unknown name logs an error and leaves
		// every material untouched.
		Shader shader = Shader.Find(shaderName);
		if (shader == null)
		{
			RALRENORLog.Error("ShaderHelper.SetShader: shader not found: " + shaderName);
			return;
		}
		if (renderers == null)
		{
			return;
		}
		foreach (Renderer renderer in renderers)
		{
			if (renderer == null)
			{
				continue;
			}
			Material[] materials = renderer.sharedMaterials;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null)
				{
					materials[i].shader = shader;
				}
			}
		}
	}
}
