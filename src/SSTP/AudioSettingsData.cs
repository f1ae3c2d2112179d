namespace SSTP
{
using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The five volumes of the audio settings, saved in LocalSettings.json. Each runs from 0 to MAX_VOLUME (the
/// steps the settings screen shows). Master goes to the AudioListener and to Wwise; music, effects and
/// commentator go to Wwise's global volume RTPCs; voice goes to the players' voice mixer through its volume curve.
/// </summary>
[Serializable]
public class AudioSettingsData
{
	/// <summary>
	/// Volumes are divided by this. The default of 10 gives 10/11 ≈ 0.909, which is 90.9 on a Wwise
	/// RTPC.
	/// </summary>
	public const float MAX_VOLUME = 11f;
	public const float DEFAULT_VOLUME = 10f;

	// Wwise RTPCs, 0–100.
	public const string MASTER_VOLUME_RTPC = "Master_Volume";
	public const string MUSIC_VOLUME_RTPC = "Music_Volume";
	public const string SFX_VOLUME_RTPC = "SFX_Volume";
	public const string COMMENTATOR_VOLUME_RTPC = "Commentator_Volume";
	// The exposed parameter of the voice mixer, in decibels.
	public const string VOICE_VOLUME_PARAMETER = "VoiceVolume";
	// The quietest level of the mixer: silence.
	public const float MIN_DECIBELS = -80f;

	public float MasterVolume = DEFAULT_VOLUME;
	public float MusicVolume = DEFAULT_VOLUME;
	public float SFXVolume = DEFAULT_VOLUME;
	public float VoiceVolume = DEFAULT_VOLUME;
	public float CommentatorVolume = DEFAULT_VOLUME;

	[NonSerialized]
	AudioMixer m_voiceMixer;
	// Maps the voice volume (0–1) to the mixer's level in decibels.
	[NonSerialized]
	AnimationCurve m_voiceCurve;

	/// <summary>The mixer that the players' voices go through, and the curve from volume to decibels.</summary>
	public void SetAudioMixer(AudioMixer mixer, AnimationCurve volumeCurve)
	{
		m_voiceMixer = mixer;
		m_voiceCurve = volumeCurve;
		ApplyVoiceVolume();
	}

	public void ApplyAllSettings()
	{
		ApplyMasterVolume();
		ApplyMusicVolume();
		ApplySFXVolume();
		ApplyVoiceVolume();
		ApplyCommentatorVolume();
	}

	public void ApplyMasterVolume()
	{
		float volume = _normalized(MasterVolume);
		// Master drives both the listener and its own RTPC. The other channels are sent
		// separately, not scaled by it here.
		AudioListener.volume = volume;
		_setRTPC(MASTER_VOLUME_RTPC, volume);
	}

	public void ApplyMusicVolume()
	{
		_setRTPC(MUSIC_VOLUME_RTPC, _normalized(MusicVolume));
	}

	public void ApplySFXVolume()
	{
		_setRTPC(SFX_VOLUME_RTPC, _normalized(SFXVolume));
	}

	public void ApplyCommentatorVolume()
	{
		_setRTPC(COMMENTATOR_VOLUME_RTPC, _normalized(CommentatorVolume));
	}

	public void ApplyVoiceVolume()
	{
		// The voice volume cannot be applied before SetAudioMixer, which applies it as soon as the
		// mixer is set.
		if (m_voiceMixer == null)
		{
			return;
		}
		m_voiceMixer.SetFloat(VOICE_VOLUME_PARAMETER, _toDecibels(_normalized(VoiceVolume)));
	}

	float _toDecibels(float volume)
	{
		// A curve with keys overrides the formula below.
		if (m_voiceCurve != null && m_voiceCurve.length > 0)
		{
			return m_voiceCurve.Evaluate(volume);
		}
		// Log10(0) is negative infinity, so zero maps straight to silence.
		if (volume <= 0f)
		{
			return MIN_DECIBELS;
		}
		// Amplitude to decibels, floored at -80. Example: 0.5 gives about -6.02 dB, 10/11 about
		// -0.83 dB, and 1e-5 (-100) is raised to -80.
		return Mathf.Max(MIN_DECIBELS, 20f * Mathf.Log10(volume));
	}

	static float _normalized(float volume)
	{
		// Out-of-range saved values, whether negative or above 11, end up within 0–1.
		return Mathf.Clamp01(volume / MAX_VOLUME);
	}

	static void _setRTPC(string rtpc, float volume)
	{
		// Scaled to the RTPCs' 0–100 range. A null game object sets the RTPC globally.
		AkSoundEngine.SetRTPCValue(rtpc, volume * 100f, null);
	}
}
}
