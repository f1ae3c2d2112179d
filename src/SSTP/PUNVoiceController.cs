namespace SSTP
{
using RALRENOR;
using UnityEngine;

/// <summary>
/// Voice chat of the local player: applies the saved voice settings (mute, push-to-talk, open mic) to the
/// local PhotonVoiceRecorder, holds the microphone activation threshold (the peak level above which open-mic
/// speech is sent), steps it, maps it onto a 0-1 slider, and calibrates it against the ambient level.
/// </summary>
public class PUNVoiceController : SingletonBehaviour<PUNVoiceController>
{
	// The peak amplitude range the threshold moves in (MicController caps its level bar at 0.4).
	public float MinThreshold = 0f;
	public float MaxThreshold = 0.4f;
	/// <summary>
	/// Twenty steps cover the default 0–0.4 range.
	/// </summary>
	public float ThresholdStep = 0.02f;

	// Calibration listens this long and puts the threshold this far above the loudest ambient peak.
	public float CalibrationTime = 2f;
	/// <summary>
	/// Example: an ambient peak of 0.1 gives 0.125. Peaks above 0.32 end at the 0.4 cap.
	/// </summary>
	public float CalibrationMargin = 1.25f;

	private PUNVoiceSettingsData m_voiceSettings;
	private bool m_isOculus;
	private float m_currentThreshold = PUNVoiceSettingsData.DEFAULT_THRESHOLD;

	private PhotonVoiceRecorder m_recorder;

	/// <summary>
	/// Negative means no calibration is running.
	/// </summary>
	private float m_calibrationTimeLeft = -1f;
	private float m_calibrationPeak;

	/// <summary>Takes the player's voice settings; the local recorder gets them as soon as it is there.</summary>
	public void Init(PUNVoiceSettingsData voiceSettings, bool isOculus)
	{
		m_voiceSettings = voiceSettings;
		m_isOculus = isOculus;
		m_currentThreshold = GetThreshold(voiceSettings);
		// Init cancels a calibration in progress.
		m_calibrationTimeLeft = -1f;

		// Drops the cached recorder so a new avatar's recorder is found and gets the new settings.
		m_recorder = null;
		_findLocalRecorder();

		Debug.Log("#VOICE# Init - muted: " + _isMuted() + ", push-to-talk: " + _isPushToTalk()
			+ ", threshold: " + m_currentThreshold + (m_isOculus ? ", Oculus/SteamVR mic" : ""));
	}

	/// <summary>The activation threshold the settings hold, within the threshold range.</summary>
	public float GetThreshold(PUNVoiceSettingsData voiceSettings)
	{
		if (voiceSettings == null)
		{
			return m_currentThreshold;
		}
		return Mathf.Clamp(voiceSettings.m_threshold, MinThreshold, MaxThreshold);
	}

	/// <summary>Maps a level or threshold from the threshold range onto [min, max].</summary>
	public float GetMappedThreshold(float value, float min, float max)
	{
		// InverseLerp clamps to 0–1, so values outside the range map to min or max. Example: 0.1
		// gives 0.25 on a 0–1 slider.
		float t = Mathf.InverseLerp(MinThreshold, MaxThreshold, value);
		return Mathf.Lerp(min, max, t);
	}

	/// <summary>Whether the local microphone is sending: switched on, in the voice room, and (open mic) above the threshold.</summary>
	public bool IsTransmitting()
	{
		PhotonVoiceRecorder recorder = _findLocalRecorder();
		if (recorder == null || _isMuted() || !recorder.IsTransmitting)
		{
			return false;
		}

		// With push-to-talk, the recorder's transmit state decides alone and the threshold is
		// ignored.
		if (_isPushToTalk())
		{
			return true;
		}
		// A peak exactly at the threshold counts as speech.
		return recorder.LevelMeter.CurrentPeakAmp >= m_currentThreshold;
	}

	/// <summary>Raises the threshold a step; saveToSettings keeps it in the player's voice settings. Returns it mapped onto 0-1.</summary>
	public float IncreaseThreshold(bool saveToSettings)
	{
		return _setThreshold(m_currentThreshold + ThresholdStep, saveToSettings);
	}

	/// <summary>Lowers the threshold a step; saveToSettings keeps it in the player's voice settings. Returns it mapped onto 0-1.</summary>
	public float DecreaseThreshold(bool saveToSettings)
	{
		return _setThreshold(m_currentThreshold - ThresholdStep, saveToSettings);
	}

	/// <summary>Listens to the microphone for CalibrationTime seconds, then sets the threshold just above the loudest peak heard.</summary>
	public void Calibrate()
	{
		m_calibrationTimeLeft = CalibrationTime;
		m_calibrationPeak = 0f;
		Debug.Log("#VOICE# Calibrating the microphone for " + CalibrationTime + "s");
	}

	void Update()
	{
		if (m_calibrationTimeLeft >= 0f)
		{
			PhotonVoiceRecorder recorder = _findLocalRecorder();
			if (recorder != null)
			{
				m_calibrationPeak = Mathf.Max(m_calibrationPeak, recorder.LevelMeter.CurrentPeakAmp);
			}

			// Unscaled, so calibration still finishes while Time.timeScale is 0.
			m_calibrationTimeLeft -= Time.unscaledDeltaTime;
			if (m_calibrationTimeLeft < 0f)
			{
				// Always saved to the settings. If no recorder was ever found, the peak stays 0
				// and the threshold drops to MinThreshold.
				_setThreshold(m_calibrationPeak * CalibrationMargin, true);
				Debug.Log("#VOICE# Calibrated - ambient peak: " + m_calibrationPeak + ", threshold: " + m_currentThreshold);
			}
		}
	}

	private float _setThreshold(float threshold, bool saveToSettings)
	{
		m_currentThreshold = Mathf.Clamp(threshold, MinThreshold, MaxThreshold);
		if (saveToSettings && m_voiceSettings != null)
		{
			m_voiceSettings.m_threshold = m_currentThreshold;
		}
		return GetMappedThreshold(m_currentThreshold, 0f, 1f);
	}

	private bool _isMuted()
	{
		return m_voiceSettings != null && m_voiceSettings.m_muteSelf;
	}

	private bool _isPushToTalk()
	{
		// Push-to-talk applies only outside VR mode. In VR the open mic is used even with the
		// setting on.
		return m_voiceSettings != null && m_voiceSettings.m_useNonVRPushToTalk
			&& !(BootstrapMainUI.Instance != null && BootstrapMainUI.Instance.isVRMode);
	}

	// The recorder on the local player's avatar (the one whose view is ours); when a new one appears it gets the
	// settings: open mic transmits unless muted, push-to-talk waits for the key.
	private PhotonVoiceRecorder _findLocalRecorder()
	{
		// A destroyed recorder compares equal to null under Unity's ==, so a new search follows.
		if (m_recorder != null)
		{
			return m_recorder;
		}

		// A scene-wide search, repeated on every call until a recorder turns up.
		PhotonVoiceRecorder[] recorders = FindObjectsOfType<PhotonVoiceRecorder>();
		for (int i = 0; i < recorders.Length; i++)
		{
			PhotonView view = recorders[i].photonView;
			// A recorder without a PhotonView is taken as local too, and the first match wins.
			if (view == null || view.isMine)
			{
				m_recorder = recorders[i];
				break;
			}
		}

		// Transmit is set only on the call that finds the recorder. Later mute or push-to-talk
		// changes reach it after Init clears the cache.
		if (m_recorder != null && m_voiceSettings != null)
		{
			m_recorder.Transmit = !_isMuted() && !_isPushToTalk();
		}
		return m_recorder;
	}
}
}
