/*
 * Presents a yes/no prompt and turns each button click into an event that callers subscribe to
 * through AddEventHandler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class FirstTimeUserController : Controller
    {
        public enum Event
        {
            NoButtonPressed,
            YesButtonPressed,
            PreviousVideoPressed
        }
        
        public Button YesButton;
        public Button NoButton;

        public override void Awake()
        {
            base.Awake();

            // Both buttons are optional. Unity's object truthiness check skips the wiring when a
            // reference is unassigned or destroyed.
            if (YesButton)
            {
                YesButton.onClick.AddListener(OnYesClicked);
            }
            if (NoButton)
            {
                NoButton.onClick.AddListener(OnNoClicked);
            }
        }

        public void OnYesClicked()
        {
            _triggerHandlerIfPresent((int) Event.YesButtonPressed);
        }

        public void OnNoClicked()
        {
            _triggerHandlerIfPresent((int) Event.NoButtonPressed);
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }
    }
}
