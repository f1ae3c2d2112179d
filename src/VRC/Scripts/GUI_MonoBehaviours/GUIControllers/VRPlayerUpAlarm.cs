/*
 * Shows a spectator's invitation prompt. Each frame, Update polls GameManager's local invitation
 * timer and shows the play and pass buttons with the remaining count while the timer is running.
 * It hides the buttons once the timer goes negative, or while arenas are changing. Button clicks
 * log a debug line and raise SpectatorPlayButtonPressed or SpectatorPassStayQButtonPressed.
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
    public class VRPlayerUpAlarm : Controller
    {
        public enum Event
        {
            SpectatorPlayButtonPressed,
            SpectatorPassStayQButtonPressed,
        }

		public Button SpectatorPlayButton;
		public Button SpectatorPassStayQButton;
		public TextMeshProUGUI InvitationTimerText;


		public override void Awake()
        {
            base.Awake();

			if (SpectatorPlayButton != null)
			{
				SpectatorPlayButton.onClick.AddListener(_playPressed);
			}

			if (SpectatorPassStayQButton != null)
			{
				SpectatorPassStayQButton.onClick.AddListener(_passStayQPressed);
			}
		}

		public override void Update()
		{
			if (GameManager.Instance != null)
			{
				// Zero still counts as running, and only a negative value hides the prompt. For
				// example, 3 shows the buttons and the text "3", while -1 hides both buttons and
				// the text.
				int timeleft = GameManager.Instance.GetLocalInvitationTimer();

				// times up
				if (timeleft < 0)
				{
					// going back to spectating after timeout 
					_hideButtons();
					InvitationTimerText.gameObject.SetActive(false);
				}
				else
				{
					// While arenas are changing, the count stays visible but the buttons are
					// hidden.
					if (GameManager.Instance.GameState == GameManager.State.ChangingArenas)
					{
						_hideButtons();
					}
					else
					{
						_showButtons();
					}
					InvitationTimerText.gameObject.SetActive(true);
					InvitationTimerText.text = GameManager.Instance.GetLocalInvitationTimer().ToString();
				}
			}
		}

		/// <summary>
		/// Both buttons must be assigned here, unlike in Awake, because Update calls this every
		/// frame.
		/// </summary>
		private void _hideButtons()
		{
			SpectatorPlayButton.gameObject.SetActive(false);
			SpectatorPassStayQButton.gameObject.SetActive(false);
		}

		private void _showButtons()
		{
			SpectatorPlayButton.gameObject.SetActive(true);
			SpectatorPassStayQButton.gameObject.SetActive(true);
		}

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
			Debug.Log("#CONTROLLERS# AddEventHandler:" + evt);
			_addEventHandler((int)evt, handler);
        }

        private void _playPressed()
		{
			Debug.Log("#CONTROLLERS# _playPressed");
			_triggerHandlerIfPresent((int)Event.SpectatorPlayButtonPressed);
		}

        private void _passStayQPressed()
		{
			Debug.Log("#CONTROLLERS# _passStayQPressed");
			_triggerHandlerIfPresent((int)Event.SpectatorPassStayQButtonPressed);
		}
    }
}
