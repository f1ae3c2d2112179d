/*
 * Shows an error dialog whose title and message can be set as literal text or as localization
 * terms, and reports dismissal to whoever subscribed. The back button and the OK button both go
 * through OnBackPressed, which raises the single BackButtonPressed event. Nothing here hides the
 * dialog, so closing it is left to the registered handler.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class ErrorMenuController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
        }
        
        public Button BackButton;
        public Button OKButton;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI MessageText;

        /// <summary>
        /// Set to true once Awake has wired the buttons.
        /// </summary>
        public bool IsReady { get; set; }

        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
                BackButton.onClick.AddListener(OnBackPressed);

            if (OKButton != null)
            {
                OKButton.onClick.AddListener(OnBackPressed);
            }

            IsReady = true;
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public override void OnBackPressed()
        {
            _close();
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int) Event.BackButtonPressed);
        }
        
        /// <summary>
        /// Unlike the buttons, TitleText and MessageText are not null-checked, so both must be
        /// assigned before any of these setters is called.
        /// </summary>
        public void SetTitle(string title)
        {
            TitleText.text = title;
        }
        public void SetMessage(string message)
        {
            MessageText.text = message;
        }
        public void SetTitleLocTerm(string term)
        {
            TitleText.SetLocTerm(term);
        }

        public void SetMessageLocTerm(string term)
        {
            MessageText.SetLocTerm(term);
        }
    }
}
