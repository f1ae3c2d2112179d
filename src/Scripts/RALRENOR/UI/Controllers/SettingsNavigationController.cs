/*
 * A modal settings hub that turns each navigation button into an event for the owning code. Awake
 * wires whichever buttons are assigned, and each private handler fires the base class handler
 * registered under its Event value. The owner registers the handlers through AddEventHandler. The
 * back button goes through OnBackPressed, so any other caller of that override raises the same
 * BackPressed event as a click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SSTP;
using TMPro;

namespace RALRENOR.UI.Controllers
{
	public class SettingsNavigationController : Controller
	{
		/// <summary>
		/// Each member's integer value is the handler key passed to the base class, so the order of
		/// the members matters to registrations.
		/// </summary>
		public enum Event
		{
			BackPressed,
            ControlsPressed,
            CodexButtonPressed,
            GraphicsButtonPressed,
            AudioButtonPressed,
            LanguagesButtonPressed,
            ComfortSettingsButtonPressed,
        }

		public Button BackButton;
		public Button CodexButton;
        public Button GraphicsButton;
        public Button AudioButton;
        public Button LanguagesButton;
        public Button ControlsButton;
        public Button ComfortSettingsButton;

		/// <summary>
		/// Buttons left unassigned are skipped, and those options then raise no event.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			if (BackButton != null)
			{
				BackButton.onClick.AddListener(OnBackPressed);
			}

			if (CodexButton != null)
			{
				CodexButton.onClick.AddListener(_codexButtonPressed);
			}

            if (GraphicsButton != null)
            {
                GraphicsButton.onClick.AddListener(_graphicsButtonPressed);
            }

            if (AudioButton != null)
            {
                AudioButton.onClick.AddListener(_audioButtonPressed);
            }

            if (LanguagesButton != null)
            {
                LanguagesButton.onClick.AddListener(_languagesButtonPressed);
            }

            if (ControlsButton != null)
            {
                ControlsButton.onClick.AddListener(_controlsPressed);
            }

            if (ComfortSettingsButton != null)
            {
                ComfortSettingsButton.onClick.AddListener(_comfortSettingsButtonPressed);
            }
        }

		/// <summary>
		/// Always reports modal.
		/// </summary>
		public override bool IsModal()
		{
			return true;
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

        void _controlsPressed()
        {
            _triggerHandlerIfPresent((int)Event.ControlsPressed);
        }

		public override void OnBackPressed()
		{
			_triggerHandlerIfPresent((int)Event.BackPressed);
		}

        void _codexButtonPressed()
		{
			_triggerHandlerIfPresent((int)Event.CodexButtonPressed);
		}

        void _graphicsButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.GraphicsButtonPressed);
        }

        void _audioButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.AudioButtonPressed);
        }

        void _languagesButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.LanguagesButtonPressed);
        }

        void _comfortSettingsButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.ComfortSettingsButtonPressed);
        }
	}
}
