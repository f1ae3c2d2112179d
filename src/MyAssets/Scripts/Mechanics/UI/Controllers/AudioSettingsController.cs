/*
 * Forwards audio settings button presses as events. Awake attaches a listener to each assigned
 * button, and each listener raises the matching Event for the handlers registered through
 * AddEventHandler. The controller changes no volume itself; the handlers of
 * IncreaseMusicVolumePressed and the other events do that work. Back goes through the public
 * OnBackPressed, so a back request from other code raises the same BackPressed event as a click.
 */
using RALRENOR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RALRENOR.UI.Controllers
{
    public class AudioSettingsController : Controller
    {
        /// <summary>
        /// Cast to int, each member is a handler key, running from 0 for BackPressed to 11 for
        /// VoiceSettingsButtonPressed. Registration and triggering both cast this enum, so they
        /// agree.
        /// </summary>
        public enum Event
        {
            BackPressed,
            IncreaseMasterVolumePressed,
            DecreaseMasterVolumePressed,
            IncreaseMusicVolumePressed,
            DecreaseMusicVolumePressed,
            IncreaseSFXVolumePressed,
            DecreaseSFXVolumePressed,
            IncreaseVoiceVolumePressed,
            DecreaseVoiceVolumePressed,
            IncreaseCommentatorVolumePressed,
            DecreaseCommentatorVolumePressed,
            VoiceSettingsButtonPressed
        }

        /// <summary>
        /// A button left unassigned in the inspector is skipped in Awake, so its event is never
        /// raised by a click.
        /// </summary>
        public Button BackButton = null;
        public Button MasterVolumeIncreaseButton = null;
        public Button MasterVolumeDecreaseButton = null;
        public TextMeshProUGUI MasterVolumeValueText = null;
        public Button MusicVolumeIncreaseButton = null;
        public Button MusicVolumeDecreaseButton = null;
        public TextMeshProUGUI MusicVolumeValueText = null;
        public Button SFXVolumeIncreaseButton = null;
        public Button SFXVolumeDecreaseButton = null;
        public TextMeshProUGUI SFXVolumeValueText = null;
        public Button VoiceVolumeIncreaseButton = null;
        public Button VoiceVolumeDecreaseButton = null;
        public TextMeshProUGUI VoiceVolumeValueText = null;
        public Button CommentatorVolumeIncreaseButton = null;
        public Button CommentatorVolumeDecreaseButton = null;
        public TextMeshProUGUI CommentatorVolumeValueText = null;
        public Button VoiceSettingsButton = null;
        public Image VoiceSettingsButtonImage = null;

        public override void Awake()
        {
            base.Awake();

            // Each button is null-checked on its own, so a panel can expose any subset of these
            // controls.
            if( BackButton != null ) {
                BackButton.onClick.AddListener( OnBackPressed );
            }

            // Master, music, SFX, voice and commentator each have an increase and a decrease
            // button. Each button is wired to its own handler, so each direction is a separate
            // event.
            if( MasterVolumeIncreaseButton != null ) {
                MasterVolumeIncreaseButton.onClick.AddListener( _onMasterVolumeIncreasePressed );
            }

            if( MasterVolumeDecreaseButton != null ) {
                MasterVolumeDecreaseButton.onClick.AddListener( _onMasterVolumeDecreasePressed );
            }

            if( MusicVolumeIncreaseButton != null ) {
                MusicVolumeIncreaseButton.onClick.AddListener( _onMusicVolumeIncreasePressed );
            }

            if( MusicVolumeDecreaseButton != null ) {
                MusicVolumeDecreaseButton.onClick.AddListener( _onMusicVolumeDecreasePressed );
            }

            if( SFXVolumeIncreaseButton != null ) {
                SFXVolumeIncreaseButton.onClick.AddListener( _onSFXVolumeIncreasePressed );
            }

            if( SFXVolumeDecreaseButton != null ) {
                SFXVolumeDecreaseButton.onClick.AddListener( _onSFXVolumeDecreasePressed );
            }

            if( VoiceVolumeIncreaseButton != null ) {
                VoiceVolumeIncreaseButton.onClick.AddListener( _onVoiceVolumeIncreasePressed );
            }

            if( VoiceVolumeDecreaseButton != null ) {
                VoiceVolumeDecreaseButton.onClick.AddListener( _onVoiceVolumeDecreasePressed );
            }

            if( CommentatorVolumeIncreaseButton != null ) {
                CommentatorVolumeIncreaseButton.onClick.AddListener( _onCommentatorVolumeIncreasePressed );
            }

            if( CommentatorVolumeDecreaseButton != null ) {
                CommentatorVolumeDecreaseButton.onClick.AddListener( _onCommentatorVolumeDecreasePressed );
            }

            if( VoiceSettingsButton != null ) {
                VoiceSettingsButton.onClick.AddListener( _onVoiceSettingsButtonPressed );
            }
        }

        /// <summary>
        /// Typed wrapper over _addEventHandler, so callers register with Event members instead of
        /// raw ints.
        /// </summary>
        public void AddEventHandler(Event evt, System.Action<Controller> handler )
        {
            _addEventHandler( ( int )evt, handler );
        }

        /// <summary>
        /// This method is public, so code other than the back button can raise BackPressed.
        /// </summary>
        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.BackPressed );
        }

        /// <summary>
        /// Each private handler below maps one button to one Event member and passes its int value
        /// to _triggerHandlerIfPresent.
        /// </summary>
        private void _onMasterVolumeIncreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.IncreaseMasterVolumePressed );
        }

        private void _onMasterVolumeDecreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.DecreaseMasterVolumePressed );
        }

        private void _onMusicVolumeIncreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.IncreaseMusicVolumePressed );
        }

        private void _onMusicVolumeDecreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.DecreaseMusicVolumePressed );
        }

        private void _onSFXVolumeIncreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.IncreaseSFXVolumePressed );
        }

        private void _onSFXVolumeDecreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.DecreaseSFXVolumePressed );
        }

        private void _onVoiceVolumeIncreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.IncreaseVoiceVolumePressed );
        }

        private void _onVoiceVolumeDecreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.DecreaseVoiceVolumePressed );
        }

        private void _onCommentatorVolumeIncreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.IncreaseCommentatorVolumePressed );
        }

        private void _onCommentatorVolumeDecreasePressed()
        {
            _triggerHandlerIfPresent( ( int )Event.DecreaseCommentatorVolumePressed );
        }

        /// <summary>
        /// Raised by the voice settings button, which has no increase or decrease counterpart.
        /// </summary>
        private void _onVoiceSettingsButtonPressed()
        {
            _triggerHandlerIfPresent( ( int )Event.VoiceSettingsButtonPressed );
        }
    }
}
