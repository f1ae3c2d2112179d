namespace SSTP
{
using System;

/// <summary>
/// The player's voice chat preferences, kept in the profile (PlayerProfile.VoiceSettings) and handed to
/// PUNVoiceController.Init: mute self, push-to-talk outside VR, and the microphone activation threshold.
/// </summary>
[Serializable]
public class PUNVoiceSettingsData
{
	// Photon Voice's own voice detection threshold (the level below which the mic does not transmit).
	public const float DEFAULT_THRESHOLD = 0.01f;

	/// <summary>
	/// When muted, PUNVoiceController reports no transmission and turns the recorder's Transmit off
	/// when it finds the recorder.
	/// </summary>
	public bool m_muteSelf = false;
	// Outside VR, transmit only while the push-to-talk key is held.
	public bool m_useNonVRPushToTalk = false;
	// The microphone activation threshold that PUNVoiceController steps up and down.
	public float m_threshold = DEFAULT_THRESHOLD;
}
}
