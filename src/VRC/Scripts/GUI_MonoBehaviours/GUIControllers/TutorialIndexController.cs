/*
 * Shows the tutorial index menu and maps each of its buttons (prepare for war, war, spectating,
 * introduction and back) to an Event. Each Event is raised through handlers registered with
 * AddEventHandler. Unassigned buttons are skipped, and the screen reports itself as modal.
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
    public class TutorialIndexController : Controller
    {
        public enum Event
        {
            PrepareForWarPressed,
            BackButtonPressed,
            WarPressed,
            SpectatingPressed,
            IntroductionPressed,
        }

		public TextMeshProUGUI HeaderText;
		public Button BackButton;
		public Button PrepareForWarButton;
		public Button WarButton;
		public Button SpectatingButton;
		public Button IntroductionButton;

        override public void Awake()
        {
            base.Awake();

			if (BackButton != null)
			{
				BackButton.onClick.AddListener( OnBackPressed );
			}

			if (PrepareForWarButton)
			{
				PrepareForWarButton.onClick.AddListener(OnPrepareForWarSelected);
			}

			if (WarButton != null)
			{
				WarButton.onClick.AddListener( OnWarSelected );
			}

			if (IntroductionButton)
			{
				IntroductionButton.onClick.AddListener(OnIntruductionPressed);
			}

			if (SpectatingButton)
			{
				SpectatingButton.onClick.AddListener(OnSpectatorSelected);
			}
		}
		/// <summary>
		/// Back input and the back button both go through _close, so BackButtonPressed is raised
		/// the same way for both.
		/// </summary>
		public override void OnBackPressed()
		{
			_close();
		}

        public void OnWarSelected()
        {
            _triggerHandlerIfPresent((int)Event.WarPressed);
        }

        public void OnSpectatorSelected()
        {
            _triggerHandlerIfPresent((int)Event.SpectatingPressed);
        }

		public void OnPrepareForWarSelected()
		{
			_triggerHandlerIfPresent((int)Event.PrepareForWarPressed);
		}

		public void OnIntruductionPressed()
		{
			_triggerHandlerIfPresent((int)Event.IntroductionPressed);
		}

        private void _close()
        {
			_triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        /// <summary>
        /// Returning true marks this screen as modal to the base Controller.
        /// </summary>
        public override bool IsModal()
        {
            return true;
        }

        /// <summary>
        /// Handlers are stored under the enum's int value, the same key the On methods raise.
        /// </summary>
        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

    }
}
