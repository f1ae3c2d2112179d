/*
 * Shows the voice settings page on the paper scroll with its threshold UI hidden. The page is
 * created once and reused, and pressing back saves the voice settings, returns to ReturnState and
 * pops the page.
 */
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates
{
    public class VoiceSettingsState : GameState
    {
        [Header("State References")]
        public VoiceSettingsController VoiceControllerPrefab;
        public GameState ReturnState;

        private VoiceSettingsController m_voiceController;

        protected override void _onEnterState()
        {
            if (m_voiceController == null)
            {
                m_voiceController = Instantiate(VoiceControllerPrefab);
                // Registered only when the page is created, so repeated entries do not stack
                // handlers.
                m_voiceController.AddEventHandler(VoiceSettingsController.Event.BackPressed, _onBackPressed);
            }

            m_voiceController.ToggleThresholdUI(false);
            MainUI.Instance.PaperScroll.PushPage(m_voiceController);
        }

        private void _onBackPressed(Controller source)
        {
            PlayerProfile.CurrentPlayer.SaveVoiceSettings(true);

            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage();
            
        }
    }
}
