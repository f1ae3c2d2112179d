using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// A bloom preset: PostProcessingSwitcher blends the realm and realm-scroll presets by the angle between the
	/// view and the menu scroll, and uses the in-game preset in the arena.
	/// </summary>
	[CreateAssetMenu(fileName = "CustomPostProcessData", menuName = "RALRENOR/Custom Post Process Data")]
	public class CustomPostProcessData : ScriptableObject
	{
		// Bloom strength (AmplifyBloomEffect.OverallIntensity).
		public float Intensity = 0.8f;
		// Brightness above which pixels bloom (AmplifyBloomEffect.OverallThreshold).
		public float Threshold = 0.53f;
	}
}
