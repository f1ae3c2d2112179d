/*
 * Shows the language settings page. A chosen language is applied at once to all localized text and
 * to the local player's tooltips. On Back it saves local settings, returns to ReturnState and
 * destroys the page once its pop finishes.
 */
using I2.Loc;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates
{
    public class LanguageSettingsState : GameState
    {
        [Header("State References")]
        public LanguageSettingsController LanguageControllerPrefab;

        public GameState ReturnState;

        private LanguageSettingsController m_controller;

        protected override void _onEnterState()
        {
            if (m_controller == null) {
                m_controller = Instantiate(LanguageControllerPrefab);
                m_controller.AddEventHandler(LanguageSettingsController.Event.BackPressed, _onBackPressed);
                m_controller.OnLanguageChange += _onLanguageChanged;
            }
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        /// <summary>
        /// Takes effect immediately: RelocalizeAll refreshes every localized element, not just this
        /// page.
        /// </summary>
        private void _onLanguageChanged(string newLang)
        {
            LocalizationManager.CurrentLanguage = newLang;
            LocalizationManager.RelocalizeAll();
            Player.LocalPlayer.RefreshTooltips();
        }

        private void _onBackPressed(Controller source)
        {
            LocalSettings.SaveSettings();
            ParentState.SwitchState(ReturnState);
            // Destroying the page and clearing m_controller in the pop callback makes the next
            // entry build a fresh page and register its handlers again.
            MainUI.Instance.PaperScroll.PopPage(true, () => {
                Destroy(m_controller.gameObject);
                m_controller = null;
            });
        }
    }
}
