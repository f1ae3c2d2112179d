/*
 * Single-player menu that turns its Back, Trials and Practice buttons into Event notifications for
 * handlers registered through AddEventHandler; each button is wired only if assigned.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class SinglePlayerController : Controller
    {
        public Button BackButton;
        [FormerlySerializedAs("TournamentButton")]
        public Button TheTrials;
        public Button PracticeButton;

        public enum Event
        {
            BackPressed,
            TrialsPressed,
            PracticePressed
        }

        public override void Awake()
        {
            base.Awake();
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }
            if (TheTrials != null)
            {
                // Cast to int because the base Controller stores handlers by integer key.
                TheTrials.onClick.AddListener(() => _triggerHandlerIfPresent((int)Event.TrialsPressed));
            }
            if (PracticeButton != null)
            {
                PracticeButton.onClick.AddListener(() => _triggerHandlerIfPresent((int)Event.PracticePressed));
            }
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        /// <summary>
        /// Shared by the Back button and any other caller of OnBackPressed, so both paths raise
        /// BackPressed.
        /// </summary>
        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent((int)Event.BackPressed);
        }
    }
}
