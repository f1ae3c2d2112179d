/*
 * A single Begin button that raises BeginPressed. InitAutoPress lets an AutoPressController on the
 * same object raise that event without a click.
 */
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class BeginNextRoundController : Controller
    {
        public enum Event
        {
            BeginPressed
        }

        public Button BeginButton = null;

        public override void Awake()
        {
            base.Awake();

            if( BeginButton != null ) {
                BeginButton.onClick.AddListener( _beginPressed );
            }
        }

        /// <summary>
        /// Registers _beginPressed with the AutoPressController on this GameObject, so an automatic
        /// press and a click reach the same handlers. That component must be present.
        /// </summary>
        public AutoPressController InitAutoPress()
        {
            AutoPressController ret = GetComponent<AutoPressController>();
            ret.RegisterActionToRun( _beginPressed );
            return ret;
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler )
        {
            _addEventHandler( ( int )evt, handler );
        }

        private void _beginPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.BeginPressed );
        }

        protected override void _onShown()
        {
        }

        protected override void _onHidden()
        {
        }
    }
}
