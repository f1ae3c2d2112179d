/*
 * A confirmation page for quitting, with yes, no and back buttons. Choosing no, or pressing back,
 * fires the No event and pops this page off the scroll given to Init, so Init must run before
 * either. Choosing yes sends session-end telemetry, disables all three buttons, shows the exiting
 * text and sets the static Quitting flag. Both choices are ignored while the page is changing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SSTP;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    // Shown when the player chooses to leave the game.
    public class QuitGameController : Controller
    {
        public enum Event
        {
            Yes,
            No
        }

        /// <summary>
        /// Static, so any code can read it. Nothing in this class sets it back to false.
        /// </summary>
        public static bool Quitting = false;
        public Button YesButton;
        public Button NoButton;
        public Button BackButton;
        public TextMeshProUGUI ExitingText;

        private PaperScroll m_myScroll;

        public override void Awake()
        {
            base.Awake();

            if (YesButton != null)
            {
                YesButton.onClick.AddListener(_yesChosen);
            }
            if (NoButton != null)
            {
                NoButton.onClick.AddListener(_noChosen);
            }
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            // ExitingText is required, and stays hidden until yes is chosen.
            ExitingText.gameObject.SetActive(false);
        }

        public void Init(PaperScroll scroll)
        {
            m_myScroll = scroll;
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        void _yesChosen()
        {
            // Ignoring the press during a page transition stops telemetry being sent while the
            // page is still animating.
            if (_isChangingPages())
            {
                return;
            }

            TelemetryHelper.SendSessionEndTelemetry();

            // Disabling every button after yes stops a second press and stops a no from popping
            // the page.
            UIUtil.DisableSelectable(YesButton);
            UIUtil.DisableSelectable(NoButton);
            UIUtil.DisableSelectable(BackButton);
            ExitingText.gameObject.SetActive(true);
            Quitting = true;
        }

        public override void OnBackPressed()
        {
            _noChosen();
        }

        void _noChosen()
        {
            if (_isChangingPages())
            {
                return;
            }

            _triggerHandlerIfPresent((int)Event.No);
            m_myScroll.PopPage();
        }
    }
}
