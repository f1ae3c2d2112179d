/*
 * Holds the player's graphics choices as serializable data and pushes them into Unity's Screen,
 * QualitySettings, XR and post-processing settings. ApplySettings first runs _verifySettings,
 * which needs the preset array from SetShadowPresetsResource. It then sets resolution, texture
 * limit, anti-aliasing for VR or desktop, and the chosen shadow preset.
 */
namespace SSTP
{
using System;
using UnityEngine;
using RALRENOR;

[Serializable]
public class GraphicsSettingsData
{
	/// <summary>
	/// The value is cast straight to QualitySettings.masterTextureLimit: normal (0) keeps full
	/// size, halved (1) uses half size and quartered (2) a quarter.
	/// </summary>
	public enum TextureQuality
	{
		normal,
		halved,
		quartered
	}

	public enum AAQuality
	{
		off,
		fxaa,
		msaaX2,
		msaaX4,
		/// <summary>
		/// MAX aliases msaaX4, the highest value.
		/// </summary>
		MAX = msaaX4
	}

	public enum FXQuality
	{
		high,
		low
	}

	const bool DEFAULT_FULLSCREEN = true;
	public const TextureQuality DEFAULT_TEXTURE_QUALITY = TextureQuality.normal;
	public const AAQuality DEFAULT_NONVR_AA_AMOUNT = AAQuality.msaaX2;
	public const AAQuality DEFAULT_VR_AA_AMOUNT = AAQuality.fxaa;
	public const float DEFAULT_VR_RENDER_SCALE = 1f;

	public ShadowPresets.ShadowQualityPreset preset;
	public TextureQuality texQlty = TextureQuality.normal;
	public int resW, resH;
	public bool fullScrn = true;
	public AAQuality aaAmount = AAQuality.msaaX2;
	public AAQuality vrAaAmount = AAQuality.fxaa;
	public FXQuality fxQlty = FXQuality.high;

	public bool IsDefault = true;
	public float renderScale = DEFAULT_VR_RENDER_SCALE;

	ShadowPresets.ShadowQualityPreset[] m_shadowPresets = null;

	public void ApplySettings(bool isVR)
	{
		_verifySettings();
		Screen.SetResolution(resW, resH, fullScrn);
		QualitySettings.masterTextureLimit = (int)texQlty;

		if (isVR)
		{
			ApplyAA(vrAaAmount);
			// Render scale applies only in VR.
			UnityEngine.XR.XRSettings.eyeTextureResolutionScale = renderScale;
		}
		else
		{
			ApplyAA(aaAmount);
		}

		ApplyShadowPreset(preset);
	}

	public static void ApplyShadowPreset(ShadowPresets.ShadowQualityPreset preset)
	{
		QualitySettings.shadows               = preset.shwQlty;
		QualitySettings.shadowCascades        = (int)preset.nShwCscds;
		QualitySettings.shadowDistance        = preset.drwDist;
		QualitySettings.shadowmaskMode        = preset.mskMde;
		QualitySettings.shadowNearPlaneOffset = preset.plnOffset;
		QualitySettings.shadowProjection      = preset.proj;
		QualitySettings.shadowResolution      = preset.res;
	}

	public static void ApplyAA(AAQuality setting)
	{
		// Finds the PostProcessLayer under the camera rig, inactive objects included, and uses the
		// Camera on that same object.
		var layer = BootstrapMainUI.Instance.CameraRig.GetComponentInChildren<UnityEngine.Rendering.PostProcessing.PostProcessLayer>(true);

		bool isFXAA = setting == AAQuality.fxaa;
		((Component)layer).GetComponent<Camera>().allowMSAA = !isFXAA;
		if (isFXAA)
		{
			layer.antialiasingMode = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
		}
		else
		{
			layer.antialiasingMode = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.None;
		}
		// Both fxaa and off fall to the default of 0 samples; for example, msaaX4 gives allowMSAA
		// true, no post-process AA and 4 samples.
		switch (setting)
		{
			case AAQuality.msaaX2:
				{
					QualitySettings.antiAliasing = 2;
					break;
				}
			case AAQuality.msaaX4:
				{
					QualitySettings.antiAliasing = 4;
					break;
				}
			default:
				{
					QualitySettings.antiAliasing = 0;
					break;
				}
		}
	}

	/// <summary>
	/// Must run before ApplySettings, since _verifySettings indexes this array; a null argument
	/// leaves the previous array in place.
	/// </summary>
	public void SetShadowPresetsResource(ShadowPresets presets)
	{
		if (presets != null)
		{
			m_shadowPresets = presets.Presets;
		}
	}

	void _verifySettings()
	{
		// Default settings overwrite the quality fields but leave resolution and fullscreen alone;
		// the shadow choice is the second-to-last preset, which is index 2 when there are 4.
		if (IsDefault)
		{
			texQlty = TextureQuality.normal;
			aaAmount = AAQuality.msaaX2;
			vrAaAmount = AAQuality.fxaa;
			preset = m_shadowPresets[m_shadowPresets.Length - 2];
			fxQlty = FXQuality.high;
			renderScale = DEFAULT_VR_RENDER_SCALE;
		}
		else
		{
			bool found = false;
			// A saved preset is matched by id and replaced with the resource's copy; an unknown id
			// falls back to the second-to-last preset.
			for (int i = 0; i < m_shadowPresets.Length; i++)
			{
				if (preset.id == m_shadowPresets[i].id)
				{
					preset = m_shadowPresets[i];
					found = true;
					break;
				}
			}
			if (!found)
			{
				preset = m_shadowPresets[m_shadowPresets.Length - 2];
			}
		}
	}
}
}
