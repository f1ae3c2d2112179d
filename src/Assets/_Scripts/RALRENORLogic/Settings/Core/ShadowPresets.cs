using System;
using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// The shadow quality presets that the graphics settings step through and apply (GraphicsSettingsData.ApplyShadowPreset).
	/// Ordered from lowest to highest; the one before the last is the default. A new asset holds the game's table.
	/// </summary>
	[CreateAssetMenu(fileName = "ShadowPresets", menuName = "RALRENOR/Shadow Presets")]
	public class ShadowPresets : ScriptableObject
	{
		/// <summary>The number of shadow cascades (QualitySettings.shadowCascades).</summary>
		public enum ShadowCascades
		{
			No = 1,
			Two = 2,
			Four = 4
		}

		/// <summary>
		/// One preset. A value type: the graphics settings keep a copy, so changing theirs leaves the table as it is.
		/// </summary>
		[Serializable]
		public struct ShadowQualityPreset
		{
			// The preset's name, also its localization term.
			public string id;
			public ShadowQuality shwQlty;
			public ShadowCascades nShwCscds;
			public float drwDist;
			public ShadowmaskMode mskMde;
			public float plnOffset;
			public ShadowProjection proj;
			public ShadowResolution res;

			public ShadowQualityPreset(string id, ShadowQuality quality, ShadowCascades cascades, float distance,
				ShadowmaskMode maskMode, float nearPlaneOffset, ShadowProjection projection, ShadowResolution resolution)
			{
				this.id = id;
				shwQlty = quality;
				nShwCscds = cascades;
				drwDist = distance;
				mskMde = maskMode;
				plnOffset = nearPlaneOffset;
				proj = projection;
				res = resolution;
			}
		}

		public ShadowQualityPreset[] Presets = new ShadowQualityPreset[]
		{
			new ShadowQualityPreset("MNU_Off",    ShadowQuality.Disable,  ShadowCascades.No,   0f,   ShadowmaskMode.Shadowmask,         3f, ShadowProjection.StableFit, ShadowResolution.Low),
			new ShadowQualityPreset("MNU_Low",    ShadowQuality.HardOnly, ShadowCascades.No,   40f,  ShadowmaskMode.Shadowmask,         3f, ShadowProjection.StableFit, ShadowResolution.Low),
			new ShadowQualityPreset("MNU_Medium", ShadowQuality.All,      ShadowCascades.Two,  80f,  ShadowmaskMode.Shadowmask,         3f, ShadowProjection.StableFit, ShadowResolution.Medium),
			new ShadowQualityPreset("MNU_High",   ShadowQuality.All,      ShadowCascades.Four, 150f, ShadowmaskMode.DistanceShadowmask, 3f, ShadowProjection.StableFit, ShadowResolution.High),
			new ShadowQualityPreset("MNU_Ultra",  ShadowQuality.All,      ShadowCascades.Four, 150f, ShadowmaskMode.DistanceShadowmask, 3f, ShadowProjection.StableFit, ShadowResolution.VeryHigh),
		};
	}
}
