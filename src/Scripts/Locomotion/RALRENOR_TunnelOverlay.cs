/*
 * Tunnel vignette overlay whose initial size, maximum size, feather and smoothing come from
 * inspector values set per platform. Start turns the object off when the VR rig has VR disabled.
 * Otherwise it records the controller platform from ControllerSetup and copies that platform's
 * values onto the base settings. Update repeats the same copy every frame, so edits to the
 * override fields take effect at once, and any other writes to those base fields are overwritten
 * on the next frame.
 */
using UnityEngine;
using VRTK;

[AddComponentMenu("VRTK/Scripts/Locomotion/RALRENOR_TunnelOverlay")]
public class RALRENOR_TunnelOverlay : VRTK_TunnelOverlay
{
	[Header("Custom Overrides")]
	[Range(-1f, 1f)]
	[Header("Oculus Overrides")]
	public float initialEffectSizeOculusOverride;
	
	[Range(0, 1f)]
	public float maximumEffectSizeOculusOverride = 0.65f;
	
	[Range(0, 0.5f)]
	public float featherSizeOculusOverride = 0.1f;

	public float smoothingTimeOculusOverride = 0.15f;

	[Header("Vive Overrides")]
	[Range(-1f, 1f)]
	public float initialEffectSizeSteamVROverride;
	
	[Range(0, 1f)]
	public float maximumEffectSizeSteamVROverride = 0.65f;
	
	[Range(0, 0.5f)]
	public float featherSizeSteamVROverride = 0.1f;

	public float smoothingTimeSteamVROverride = 0.15f;

	
	/// <summary>
	/// Keeps the enum's default value until Start sets it. A platform other than Oculus or SteamVR
	/// leaves the base settings untouched in both switches.
	/// </summary>
	private ControllerSetup.ControllerPlatform platform;

	public void Start()
	{
		// The scene must contain a VRRig and a ControllerSetup. FindObjectOfType returns null when
		// one is missing, and the member access then throws.
		if( FindObjectOfType<RALRENOR.VRRig>().DisableVR )
		{
			gameObject.SetActive( false );
			return;
		}
		
		ControllerSetup setup = FindObjectOfType<ControllerSetup>();
		platform = setup.controllerPlatform;
		
		_setDefaults();
	}
	
	private void _setDefaults()
	{
		switch (platform)
		{
			case ControllerSetup.ControllerPlatform.Oculus:
				initialEffectSize = initialEffectSizeOculusOverride;
				maximumEffectSize = maximumEffectSizeOculusOverride;
				featherSize = featherSizeOculusOverride;
				smoothingTime = smoothingTimeOculusOverride;
				break;
			case ControllerSetup.ControllerPlatform.SteamVR:
				initialEffectSize = initialEffectSizeSteamVROverride;
				maximumEffectSize = maximumEffectSizeSteamVROverride;
				featherSize = featherSizeSteamVROverride;
				smoothingTime = smoothingTimeSteamVROverride;					
				break;
		}
	}

	public void Update()
	{
		switch (platform)
		{
			case ControllerSetup.ControllerPlatform.Oculus:
				initialEffectSize = initialEffectSizeOculusOverride;
				maximumEffectSize = maximumEffectSizeOculusOverride;
				featherSize = featherSizeOculusOverride;
				smoothingTime = smoothingTimeOculusOverride;
				break;
			case ControllerSetup.ControllerPlatform.SteamVR:
				initialEffectSize = initialEffectSizeSteamVROverride;
				maximumEffectSize = maximumEffectSizeSteamVROverride;
				featherSize = featherSizeSteamVROverride;
				smoothingTime = smoothingTimeSteamVROverride;					
				break;
		}
	}
}
