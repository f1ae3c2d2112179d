/*
 * A quick-match menu panel that turns its button clicks into controller events, which the owning
 * code subscribes to through AddEventHandler. Awake wires each assigned button to a private
 * handler, and each handler fires the base class handler registered under the matching Event
 * value. The allow-queues button also flips a tick image before its event fires. The owner drives
 * the rest of the display directly: it sets the message text, sets the tick state, and shows or
 * hides the option buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SSTP;
using TMPro;

namespace RALRENOR.UI.Controllers
{
	public class QuickMatchMenuController : Controller
	{
		/// <summary>
		/// The integer value of each member is the key used to register and trigger handlers in the
		/// base Controller, so reordering members changes which handler a saved key reaches.
		/// </summary>
		public enum Event
		{
			BackButtonPressed,
			AllowQueuesPressed,
			PlayAIPressed,
            ViewArenasPressed,
		}

        public Button BackButton;
        public Button AllowQueuesButton;
        public Button PlayAIButton;
        public Button ViewArenasButton;

        public TextMeshProUGUI OptionsText;
        public TextMeshProUGUI MessageText;

        public Image Tick;

		/// <summary>
		/// Each button is optional, so a prefab that leaves one unassigned still initialises, and
		/// that button simply raises no event.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			if (BackButton != null)
			{
				BackButton.onClick.AddListener(OnBackPressed);
			}
			if (AllowQueuesButton != null)
			{
				AllowQueuesButton.onClick.AddListener(_allowQueuesPressed);
			}
			if (PlayAIButton != null)
			{
				PlayAIButton.onClick.AddListener(_playAIPressed);
			}
            if (ViewArenasButton != null)
            {
                ViewArenasButton.onClick.AddListener(_viewArenasPressed);
            }
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		public override void OnBackPressed()
		{
			_close();
		}

		private void _close()
		{
			_triggerHandlerIfPresent((int)Event.BackButtonPressed);
		}

        /// <summary>
        /// The tick is flipped before the event fires, so a handler that reads Tick.enabled sees
        /// the new state.
        /// </summary>
        private void _allowQueuesPressed()
        {
            _toggleNoQueue();
            _triggerHandlerIfPresent((int)Event.AllowQueuesPressed);
        }

        private void _toggleNoQueue()
        {
            Tick.enabled = !Tick.enabled;
        }

        public void SetMessage(string message)
        {
            MessageText.text = message;
        }

        /// <summary>
        /// Sets the tick outright rather than toggling it, so the owner can bring the display in
        /// line with a stored preference.
        /// </summary>
        public void SetNoQueue(bool value)
        {
            Tick.enabled = value;
        }

        /// <summary>
        /// Unlike Awake, this and HideButtons do not check for null, so PlayAIButton,
        /// ViewArenasButton and OptionsText must all be assigned before either is called.
        /// </summary>
        public void ShowButtons()
        {
            PlayAIButton.gameObject.SetActive(true);
            ViewArenasButton.gameObject.SetActive(true);
            OptionsText.gameObject.SetActive(true);
        }

        public void HideButtons()
        {
            PlayAIButton.gameObject.SetActive(false);
            ViewArenasButton.gameObject.SetActive(false);
            OptionsText.gameObject.SetActive(false);
        }

        private void _playAIPressed()
        {
            _triggerHandlerIfPresent((int)Event.PlayAIPressed);
        }

        private void _viewArenasPressed()
        {
            _triggerHandlerIfPresent((int)Event.ViewArenasPressed);
        }
    }
}
