/*
 * Shows voice chat settings: mute and push-to-talk ticks stored in the current player's
 * VoiceSettings, microphone threshold buttons with a fill bar, and an icon lit while
 * PUNVoiceController reports transmitting. OnEnable reloads the ticks and threshold from the
 * profile each time the panel is enabled. Update refreshes the mic icon every frame, and each
 * toggle writes the profile before raising its event. In VR, the push-to-talk option is hidden and
 * its button is left unwired.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.Net;
using TMPro;
using SSTP;


namespace RALRENOR.UI.Controllers
{
    public class VoiceSettingsController : Controller
    {
        public enum Event
        {
            BackPressed,
            MuteMePressed,
            PushToTalkPressed,
        }

		public Button BackButton;
		public Button MuteMeButton;
		public Image MuteMeTick;

		[InspectorNote("This GO gets disabled in VR")]
		public GameObject PushToTalkGO;
		public Button PushToTalkButton;
		public Image PushToTalkTick;

		public Button IncreaseThreshold;
		public Button DecreaseThreshold;
		public Image MicTransmitting;
		public Image Threshold;
		public GameObject ThresholdUIRoot;

		override public void Awake()
        {
            base.Awake();

			if (BackButton != null)
			{
				BackButton.onClick.AddListener( _onBackButtonPressed );
			}

			if (MuteMeButton != null)
			{
				MuteMeButton.onClick.AddListener(_muteMePressed);
			}

			// Push-to-talk is offered only outside VR; in VR the whole PushToTalkGO is switched
			// off instead of wiring its button.
			if (!BootstrapMainUI.Instance.isVRMode)
			{
				if (PushToTalkButton != null)
				{
					PushToTalkButton.onClick.AddListener(_pushToTalkButtonPressed);
				}	
			}
			else
			{
				PushToTalkGO.SetActive(false);
			}

			if (IncreaseThreshold != null)
			{
				IncreaseThreshold.onClick.AddListener(_increaseButtonPressed);
			}

			if (DecreaseThreshold != null)
			{
				DecreaseThreshold.onClick.AddListener(_decreaseButtonPressed);
			}
		}

		public override void Update()
		{
			base.Update();
			_updateMicImage();
		}

		private void OnEnable()
		{
			var voicesets = PlayerProfile.CurrentPlayer.VoiceSettings;
			MuteMeTick.enabled = voicesets.m_muteSelf;
			PushToTalkTick.enabled = voicesets.m_useNonVRPushToTalk;

			// The stored threshold is mapped into the range 0 to 1 for the fill amount.
			var currentThreshold = SingletonBehaviour<PUNVoiceController>.Instance.GetThreshold(voicesets);
			_setThreshold(currentThreshold);
		}

		public void AddEventHandler(Event evt, Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		/// <summary>
		/// Sets only the tick, not the stored profile value; SetPushToTalk works the same way.
		/// </summary>
		public void SetMuteMe(bool muteOn = false)
		{
			MuteMeTick.enabled = muteOn;
		}

		public void SetPushToTalk(bool enabled)
		{
			PushToTalkTick.enabled = enabled;
		}

		public void ToggleThresholdUI(bool enabled)
		{
			ThresholdUIRoot.SetActive(enabled);
		}

		private void _updateMicImage()
		{
			var isTransmitting = SingletonBehaviour<PUNVoiceController>.Instance.IsTransmitting();

			if (isTransmitting)
			{
				MicTransmitting.gameObject.SetActive(true);
			}
			else
			{
				MicTransmitting.gameObject.SetActive(false);
			}
		}

		private void _muteMePressed()
		{
			MuteMeTick.enabled = !MuteMeTick.enabled;
			// The profile is updated before the event fires, so handlers read the new mute state.
			PlayerProfile.CurrentPlayer.VoiceSettings.m_muteSelf = MuteMeTick.enabled;
			_triggerHandlerIfPresent((int)Event.MuteMePressed);
		}

		private void _increaseButtonPressed()
		{
			// The value returned by the voice controller goes straight into the fill amount,
			// without the mapping that _setThreshold applies.
			var newThreshold = SingletonBehaviour<PUNVoiceController>.Instance.IncreaseThreshold(true);
			Threshold.fillAmount = newThreshold;
		}

		private void _decreaseButtonPressed()
		{
			var newThreshold = SingletonBehaviour<PUNVoiceController>.Instance.DecreaseThreshold(true);
			Threshold.fillAmount = newThreshold;
		}

		private void _setThreshold(float num)
		{
			Threshold.fillAmount = SingletonBehaviour<PUNVoiceController>.Instance.GetMappedThreshold(num, 0f, 1f);
		}

		private void _pushToTalkButtonPressed()
		{
			PushToTalkTick.enabled = !PushToTalkTick.enabled;
			// As with mute, the profile is written before PushToTalkPressed is raised.
			PlayerProfile.CurrentPlayer.VoiceSettings.m_useNonVRPushToTalk = PushToTalkTick.enabled;
			_triggerHandlerIfPresent((int)Event.PushToTalkPressed);
		}

        private void _onBackButtonPressed()
		{
			_triggerHandlerIfPresent((int)Event.BackPressed);
		}
    }
}
