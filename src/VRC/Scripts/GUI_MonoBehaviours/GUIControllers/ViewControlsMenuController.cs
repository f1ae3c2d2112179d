/*
 * Shows the controls help page, with tick toggles for tooltips and quick select stored in the
 * current player's ControlsSettings and one controller picture chosen by platform. Awake wires the
 * buttons, loads the ticks in VR mode and calls _setControlImage, which finds the scene's
 * ControllerSetup. Update relies on that lookup and, on Oculus, swaps between the Touch and
 * gamepad pictures when the active controller changes. Init pushes the page onto a PaperScroll,
 * and back raises BackButtonPressed.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.Net;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class ViewControlsMenuController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
        }

        public Button BackButton;
        public Button ToolTipsButton;
        public Image TooltipsTick;
        public Button QuickSelectButton;
        public Image QuickSelectTick;
		public GameObject OculusTouch;
		public GameObject Vive;
		public GameObject PCMouseAndKeyboard;
		public GameObject Gamepad;
		private PaperScroll m_myScroll;
		/// <summary>
		/// The controller whose picture is showing; Update compares the active controller against
		/// it so that it switches only on a change.
		/// </summary>
		private OVRInput.Controller m_lastShownControls = OVRInput.Controller.None;
		ControllerSetup m_controllerSetup;

		override public void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

			if (ToolTipsButton)
			{
				ToolTipsButton.onClick.AddListener(_tooltipsPressed);
			}

			if (QuickSelectButton)
			{
				QuickSelectButton.onClick.AddListener(_quickSelectPressed);
			}

			if (BootstrapMainUI.Instance.isVRMode)
			{
				// Outside VR mode, the ticks keep whatever state they have in the scene.
				TooltipsTick.enabled = PlayerProfile.CurrentPlayer.ControlsSettings.m_stt;
				QuickSelectTick.enabled = PlayerProfile.CurrentPlayer.ControlsSettings.m_qs;
			}

			_setControlImage();

		}

		private void _tooltipsPressed()
		{
			// The tick's enabled flag is the toggle state. It is flipped first, then copied to the
			// profile and passed to the camera rig's tooltips.
			TooltipsTick.enabled = !TooltipsTick.enabled;
			PlayerProfile.CurrentPlayer.ControlsSettings.m_stt = TooltipsTick.enabled;
			BootstrapMainUI.Instance.CameraRig.ToggleTooltips(PlayerProfile.CurrentPlayer.ControlsSettings.m_stt);
		}

		private void _quickSelectPressed()
		{
			QuickSelectTick.enabled = !QuickSelectTick.enabled;
			PlayerProfile.CurrentPlayer.ControlsSettings.m_qs = QuickSelectTick.enabled;
		}

		private void _setControlImage()
		{
			// All four pictures are hidden first so that at most one stays on; a platform not
			// listed below shows none.
			OculusTouch.SetActive(false);
			Vive.SetActive(false);
			PCMouseAndKeyboard.SetActive(false);
			Gamepad.SetActive(false);

			m_controllerSetup = FindObjectOfType<ControllerSetup>();

			switch (m_controllerSetup.controllerPlatform)
			{
				default:
					break;
				case ControllerSetup.ControllerPlatform.NonVRKeyboard:
				// Both non-VR platforms share the keyboard-and-mouse picture, and the Gamepad
				// picture is not used for them.
				case ControllerSetup.ControllerPlatform.NonVRJoypad:
					PCMouseAndKeyboard.SetActive(true);
					break;

				case ControllerSetup.ControllerPlatform.Oculus:
				case ControllerSetup.ControllerPlatform.Simulator:
					m_lastShownControls = Player.LocalPlayer.LastOculusControlMethod;
					if (m_lastShownControls == OVRInput.Controller.Gamepad)
					{
						Gamepad.SetActive(true);
					}
					else
					{
						OculusTouch.SetActive(true);
					}

					break;


				case ControllerSetup.ControllerPlatform.SteamVR:
					Vive.SetActive(true);
					break;

			}
		}

		public void Init(PaperScroll scroll)
		{
			m_myScroll = scroll;
			m_myScroll.PushPage(this);
		}

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }
        override public void OnBackPressed()
        {
			_triggerHandlerIfPresent((int)Event.BackButtonPressed);
		}

		public void Update()
		{
			// Only Oculus swaps pictures live; Simulator keeps the picture chosen in
			// _setControlImage.
			if (m_controllerSetup.controllerPlatform  == ControllerSetup.ControllerPlatform.Oculus)
			{
				var currentController =  OVRInput.GetActiveController();
				if (currentController != m_lastShownControls)
				{
					if (currentController == OVRInput.Controller.Gamepad)
					{
						OculusTouch.SetActive(false);
						Gamepad.SetActive(true);
					}
					else
					{
						Gamepad.SetActive(false);
						OculusTouch.SetActive(true);
					}

					m_lastShownControls = currentController;
				}
			}
		}
	}
}
