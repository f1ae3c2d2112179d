/*
 * Shows a modal announcement. Its text is set through SetAnnouncementBody, and its single button
 * raises NextOrOkPressed. Back requests are ignored, so the event comes from the button or from
 * TriggerHandler.
 */
using RALRENOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RALRENOR.UI.Controllers
{
    public class AnnouncementsController: Controller
    {
        public enum Event
        {
            NextOrOkPressed
        }

        public Button NextAndOkButton = null;
        public TextMeshProUGUI AnnouncementBody = null;

        public override void Awake()
        {
            base.Awake();

            if( NextAndOkButton != null ) {
                NextAndOkButton.onClick.AddListener( _nextOrOkPressed );
            }
        }

        private void _nextOrOkPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.NextOrOkPressed );
        }

        public void SetAnnouncementBody( string body )
        {
            AnnouncementBody.text = body;
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler )
        {
            _addEventHandler( ( int )evt, handler );
        }

        public override bool IsModal()
        {
            return true;
        }

        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Lets other code raise any Event as though its button had been pressed.
        /// </summary>
        public void TriggerHandler(Event evnt)
        {
            _triggerHandlerIfPresent( ( int )evnt );
        }
    }
}
