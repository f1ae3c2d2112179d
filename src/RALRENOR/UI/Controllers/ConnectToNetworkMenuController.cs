/*
 * Shows a message with a back button; back, whether from the button or an OnBackPressed call,
 * raises BackButtonPressed through the base handler table. SetMessage replaces the shown text.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;


namespace RALRENOR.UI.Controllers
{
    public class ConnectToNetworkMenuController : Controller
    {
        public enum Event
        {
            BackButtonPressed
        }

        public Button BackButton;
        public TextMeshProUGUI MessageText;

        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public override void OnBackPressed()
        {
            _close();
        }

        /// <summary>
        /// Only raises the event without hiding anything; the registered handler decides what
        /// closes.
        /// </summary>
        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        public void SetMessage(string message)
        {
            MessageText.text = message;
        }
    }
}
