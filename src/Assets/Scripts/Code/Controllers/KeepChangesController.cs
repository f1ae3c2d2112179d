/*
 * Shows a keep-changes prompt with a seconds countdown. Yes and No clicks raise their events,
 * while StartCountdown runs a coroutine that writes the remaining seconds once per real-time
 * second and raises CountdownFinished when it reaches zero. StopCountdown halts the countdown so
 * that event is not raised.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;


namespace RALRENOR.UI.Controllers
{
    public class KeepChangesController : Controller
    {
        public enum Event
        {
            YesPressed    = 0,
            NoPressed     = 1,
            CountdownFinished = 2
        }

        public Button YesButton;
        public Button NoButton;
        public TextMeshProUGUI CountdownText;

        // Unity Methods:
        public override void Awake()
        {
            base.Awake();

            if (YesButton != null)
            {
                YesButton.onClick.AddListener(_onYesPressed);
            }

            if (NoButton != null)
            {
                NoButton.onClick.AddListener(_onNoPressed);
            }
        }

        // Public Methods:
        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public void StartCountdown(int seconds)
        {
            // A second call without StopCountdown runs two countdowns side by side, both writing
            // the text and each raising CountdownFinished.
            StartCoroutine(_countdownRoutine(seconds));
        }

        public void StopCountdown()
        {
            // Stops every coroutine on this component, not only the countdown.
            StopAllCoroutines();
        }

        // Private Methods:

        void _onYesPressed()
        {
            _triggerHandlerIfPresent((int)Event.YesPressed);
        }

        void _onNoPressed()
        {
            _triggerHandlerIfPresent((int)Event.NoPressed);
        }

        IEnumerator _countdownRoutine(int seconds)
        {
            // With seconds 3 the text shows 3, 2 and 1, each for one real second, then the event
            // fires. Zero or less skips the loop and fires it inside the StartCountdown call.
            // Real-time waits ignore Time.timeScale.
            while (seconds > 0)
            {
                CountdownText.text = seconds.ToString();
                yield return new WaitForSecondsRealtime(1.0f);
                --seconds;
            }

            _triggerHandlerIfPresent((int)Event.CountdownFinished);
        }
    }
}
