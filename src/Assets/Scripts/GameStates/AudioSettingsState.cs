/*
 * Game state for the audio settings page. The first entry instantiates the controller, wires its
 * back and voice-settings events and wraps it in an AudioSettingsHandlers object. Every entry
 * pushes the page onto the paper scroll. Back saves local settings, drops the handlers reference,
 * returns to ReturnState and pops the page. The voice button only switches to VoiceSettingsState.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class AudioSettingsState : GameState
    {
        [Header("State References")] public AudioSettingsController AudioControllerPrefab;
        public GameState VoiceSettingsState;
        public GameState ReturnState;

        private AudioSettingsController m_audioController;
        private AudioSettingsHandlers m_eventHandlers;

        protected override void _onEnterState()
        {
            if (m_audioController == null)
            {
                m_audioController = Instantiate(AudioControllerPrefab);
                m_audioController.AddEventHandler(AudioSettingsController.Event.BackPressed, _onBackPressed);
                m_audioController.AddEventHandler(AudioSettingsController.Event.VoiceSettingsButtonPressed,
                    _onVoiceSettingsPressed);
                m_eventHandlers = new AudioSettingsHandlers(m_audioController);
            }

            MainUI.Instance.PaperScroll.PushPage(m_audioController);
        }

        private void _onBackPressed(Controller source)
        {
            // Saving comes before the state switch, so edits made on this page are written when
            // leaving.
            LocalSettings.SaveSettings();
            m_eventHandlers = null;
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true);
        }

        private void _onVoiceSettingsPressed(Controller source)
        {
            // Unlike the back path, no page is popped here, so the audio page stays on the scroll.
            ParentState.SwitchState(VoiceSettingsState);
        }
    }
}
