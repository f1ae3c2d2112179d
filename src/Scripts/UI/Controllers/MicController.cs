/*
 * Drives the voice-chat mic widget each frame from a voice recorder and the current player's voice
 * settings: the speak lines while transmitting, the background colour, the push-to-talk or
 * open-mic text, a decaying input-level bar and a threshold slider. SetVoiceRecorder must run
 * before Update reads the recorder, level meter and settings, and in the unit viewer it returns
 * early and leaves them unset.
 */
using ExitGames.Client.Photon.Voice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class MicController : Controller
	{
		[Header("Images")]
		public Image MicSpeakLines;
		public Image MicBackground;
		public Image MicMutedTick;
		public Color MicBackgroundPushingColor = Color.green;
		public Color MicBackgroundUnpushedColor = Color.gray;
		/// <summary>
		/// Rate per second at which the held input level falls once the peak drops below it.
		/// </summary>
		public float MicBarFallSpeed = 0.25f;

		[Header("Sliders")]
		public Slider MicInputSlider;

		public Slider ThresholdSlider;

		[Header("Text")]
		public TextMeshProUGUI PTTText;

		public TextMeshProUGUI OpenMicText;

		private PhotonVoiceRecorder m_voiceRecorder;
		private AudioUtil.ILevelMeter m_levelMeter;
		private SSTP.PUNVoiceSettingsData m_voiceSettingsData;

		private float m_lastBarValue;

		public override void Awake()
		{
			base.Awake();
		}

		public override void Update()
		{
			_updateMicGraphic();
			_updateMicInputSlider();
			_updateThresholdSlider();
		}

		public void SetVoiceRecorder(PhotonVoiceRecorder recorder)
		{
			if (UnitViewerState.InUnitViewer)
			{
				return;
			}

			m_voiceRecorder = recorder;
			m_levelMeter = m_voiceRecorder.LevelMeter;
			m_voiceSettingsData = PlayerProfile.CurrentPlayer.VoiceSettings;
		}

		void _updateMicGraphic()
		{
			//Lines
			if (m_voiceRecorder.IsTransmitting)
			{
				MicSpeakLines.enabled = true;
			}
			else
			{
				MicSpeakLines.enabled = false;
			}

			//Background
			KeyCode pushToTalkKey = LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PushToTalk);

			// The pushing colour shows with open mic, while self-muted, or while the push-to-talk
			// key is held; only push-to-talk mode with the key up shows the unpushed colour.
			if (!m_voiceSettingsData.m_useNonVRPushToTalk || m_voiceSettingsData.m_muteSelf || Input.GetKey(pushToTalkKey))
			{
				MicBackground.color = MicBackgroundPushingColor;
			}
			else
			{
				MicBackground.color = MicBackgroundUnpushedColor;
			}

			//Text
			if (m_voiceSettingsData.m_useNonVRPushToTalk)
			{
				PTTText.gameObject.SetActive(true);
				OpenMicText.gameObject.SetActive(false);

				PTTText.SetLocParam("PTT_KEY", pushToTalkKey.ToString());
			}
			else
			{
				OpenMicText.gameObject.SetActive(true);
				PTTText.gameObject.SetActive(false);
			}

			// Muted tick
			MicMutedTick.enabled = m_voiceSettingsData.m_muteSelf;
		}

		void _updateMicInputSlider()
		{
			float volume = 0;

			if (!m_voiceSettingsData.m_muteSelf)
			{
				//We need this so we can check if push to talk has been pressed to reset the mic level
				bool pushToTalk = !m_voiceSettingsData.m_useNonVRPushToTalk ||
					Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PushToTalk));

				if (pushToTalk)
				{
					volume = m_levelMeter.CurrentPeakAmp;

					// Rising peaks are capped at 0.4 and held; otherwise the held value falls by
					// deltaTime times MicBarFallSpeed, so 0.3 held with a 0.02 s frame and a speed
					// of 0.25 gives 0.295.
					if (volume > m_lastBarValue)
					{
						volume = volume > 0.4f ? 0.4f : volume;
						m_lastBarValue = volume;
					}
					else
					{
						m_lastBarValue -= Time.deltaTime * MicBarFallSpeed;
						volume = m_lastBarValue;
					}

					volume = SSTP.PUNVoiceController.Instance.GetMappedThreshold(volume, 0, 1);
				}
			}

			// When muted, or in push-to-talk mode with the key up, the bar reads 0 while the held
			// value is kept for later frames.
			MicInputSlider.value = volume;
		}

		void _updateThresholdSlider()
		{
			float armoredThreshold = SSTP.PUNVoiceController.Instance.GetThreshold(m_voiceSettingsData);
			// Goes through the same 0 to 1 mapping as the input bar, so the two sliders share one
			// scale.
			ThresholdSlider.value = SSTP.PUNVoiceController.Instance.GetMappedThreshold(armoredThreshold, 0, 1);
		}
	}
}
