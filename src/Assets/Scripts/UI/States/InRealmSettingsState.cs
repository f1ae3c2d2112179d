/*
 * Runs the in-realm settings menu. On first entry it builds either the VR or the non-VR navigation
 * page, chosen from the platform settings, and wires its buttons to the handlers below. On every
 * entry it pushes that page onto the paper scroll. Each button handler switches the parent state
 * to one of the referenced sub-states. Graphics, audio, languages and Back save all player
 * settings first, and Back also pops the page that entry pushed.
 */
using I2.Loc;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates
{
    public class InRealmSettingsState : GameState
    {
        public SettingsNavigationController NonVrControllerPrefab;
        public SettingsNavigationController VrControllerPrefab;

        public GameState ControlsState;

        public GameState ReturnState;
        public GameState TutorialState;
        public GameState GraphicsState;
        public GameState AudioState;
        public GameState LanguageState;
        public GameState ComfortSettingsState;

        /// <summary>
        /// Created on first entry and kept for later entries, so the VR or non-VR choice made then
        /// stays for this object's lifetime and the handlers are registered only once.
        /// </summary>
        private SettingsNavigationController m_controller;

        protected override void _onEnterState()
        {
            if (m_controller == null) {
                bool vrController = BootstrapMainUI.Instance.PlatformSettings.UseVRControllers;
                m_controller = vrController
                    ? Instantiate(VrControllerPrefab)
                    : Instantiate(NonVrControllerPrefab);

                m_controller.AddEventHandler(SettingsNavigationController.Event.ControlsPressed, _onControlsPressed);
                m_controller.AddEventHandler(SettingsNavigationController.Event.GraphicsButtonPressed, _onGraphicsPressed);
                m_controller.AddEventHandler(SettingsNavigationController.Event.AudioButtonPressed, _onAudioPressed);
                m_controller.AddEventHandler(SettingsNavigationController.Event.LanguagesButtonPressed, _onLanguagesPressed);
                m_controller.AddEventHandler(SettingsNavigationController.Event.BackPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(SettingsNavigationController.Event.ComfortSettingsButtonPressed, _onComfortSettingsPressed);


            }
            // Pushed on every entry, including re-entries that reuse the existing controller; the
            // Back handler is what pops it.
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        protected override void _onUpdateState(float delta)
        {
        }

        private void _onTutorialPressed(Controller source)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            ParentState.SwitchState(TutorialState);
        }

        private void _onGraphicsPressed(Controller source)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            ParentState.SwitchState(GraphicsState);
        }

        private void _onAudioPressed(Controller source)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            ParentState.SwitchState(AudioState);
        }

        private void _onLanguagesPressed(Controller source)
        {
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            ParentState.SwitchState(LanguageState);
        }

        /// <summary>
        /// Controls and comfort settings switch straight away without calling SaveAllSettings,
        /// unlike graphics, audio and languages.
        /// </summary>
        private void _onControlsPressed(Controller source)
        {
            ParentState.SwitchState(ControlsState);
        }

        private void _onComfortSettingsPressed(Controller source)
        {
            ParentState.SwitchState(ComfortSettingsState);
        }

        private void _onBackButtonPressed(Controller source)
        {
            // A press is ignored while this state's object is inactive in the hierarchy, so
            // nothing is saved, switched or popped.
            if (!gameObject.activeInHierarchy) {
                return;
            }
            PlayerProfile.CurrentPlayer.SaveAllSettings();
            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true);
        }
    }
}
