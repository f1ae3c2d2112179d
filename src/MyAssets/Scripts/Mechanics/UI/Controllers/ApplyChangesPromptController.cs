/*
 * A yes/no prompt that turns each button click into a YesPressed or NoPressed event for the
 * handlers registered through AddEventHandler, and takes no action of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class ApplyChangesPromptController : Controller
    {
        public enum Event
        {
            YesPressed,
            NoPressed
        }

        public Button YesButton = null;
        public Button NoButton = null;

        public override void Awake()
        {
            base.Awake();

            if( YesButton != null ) {
                YesButton.onClick.AddListener( _yesPressed );
            }

            if( NoButton != null ) {
                NoButton.onClick.AddListener( _noPressed );
            }
        }

        /// <summary>
        /// Handlers are keyed by the enum value cast to int, the same key used by the triggers
        /// below.
        /// </summary>
        public void AddEventHandler(Event evt, System.Action<Controller> handler )
        {
            _addEventHandler( ( int )evt, handler );
        }

        private void _yesPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.YesPressed );
        }

        private void _noPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.NoPressed );
        }
    }
}
