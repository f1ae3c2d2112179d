/*
 * Shows either a control-scheme page or a key-mapping page, depending on the platform in the
 * scene's ControllerSetup. Joypad, mouse-and-keyboard and keyboard platforms get the key-mapping
 * screen. The view-controls screen is created once and reused. Back and apply both leave the state
 * and pop the page. When the pop's callback runs on the key-mapping path, that screen is destroyed
 * and its field cleared, so the next entry instantiates it afresh with new handlers.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Net;

namespace RALRENOR.GameStates
{
    public class InRealmControlsState : GameState
    {
        public KeyMappingScreenController KeyMappingControllerPrefab;
        public ViewControlsMenuController ControllerPrefab;
        public GameState ReturnState;

        private ViewControlsMenuController m_controlsScreenController;
        private KeyMappingScreenController m_keymappingsScreenController;
        
        /// <summary>
        /// Chooses which screen is created, pushed and destroyed; it is set on entry when the
        /// platform is one of the three listed.
        /// </summary>
        private bool m_showingKeymappings = false;

        protected override void _onEnterState ()
        {
            // The code expects a ControllerSetup to exist in the scene.
            ControllerSetup controllerJoy = FindObjectOfType<ControllerSetup>();
            if (controllerJoy.controllerPlatform == ControllerSetup.ControllerPlatform.NonVRJoypad || controllerJoy.controllerPlatform == ControllerSetup.ControllerPlatform.NonVRMouseKeyboard || controllerJoy.controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard)
            {
                m_showingKeymappings = true;
            }
            // Each screen is instantiated only when its field is null, so handlers are registered
            // once per instance.
            if (!m_showingKeymappings && m_controlsScreenController == null)
            {
                m_controlsScreenController = Instantiate(ControllerPrefab);
                m_controlsScreenController.AddEventHandler(ViewControlsMenuController.Event.BackButtonPressed, _onBackButtonPressed);
            }
            else if(m_showingKeymappings && m_keymappingsScreenController == null)
            {
                m_keymappingsScreenController = Instantiate(KeyMappingControllerPrefab);
                m_keymappingsScreenController.AddEventHandler(KeyMappingScreenController.Event.BackButtonPressed, _onBackButtonPressed);
                m_keymappingsScreenController.AddEventHandler(KeyMappingScreenController.Event.ApplyButtonPressed, _onApplyButtonPressed);
           
            }
            if (m_showingKeymappings)
            {
                // Show is called on the key-mapping screen before it is pushed; the view-controls
                // screen is pushed without it.
                m_keymappingsScreenController.Show();
                MainUI.Instance.PaperScroll.PushPage(m_keymappingsScreenController);

            }
            else
            {
                MainUI.Instance.PaperScroll.PushPage(m_controlsScreenController);
            }
        }

        private void _onBackButtonPressed (Controller controller)
        {
            if (!gameObject.activeInHierarchy)
                return;

            ParentState.SwitchState(ReturnState);
            // Destruction runs inside the PopPage callback, so the page is removed from the scroll
            // before its object is destroyed.
            MainUI.Instance.PaperScroll.PopPage(true, () =>
            {
                if (m_showingKeymappings)
                {
                    Destroy(m_keymappingsScreenController.gameObject);
                    // Clearing the field makes the next entry create a new key-mapping screen.
                    m_keymappingsScreenController = null;
                }
            });
        }
        /// <summary>
        /// Leaves the state and pops the page exactly like the back path.
        /// </summary>
        private void _onApplyButtonPressed(Controller controller)
        {
            if (!gameObject.activeInHierarchy)
                return;

            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage(true, () =>
            {
                if (m_showingKeymappings)
                {
                    Destroy(m_keymappingsScreenController.gameObject);
                    m_keymappingsScreenController = null;
                }
            });
        }
    }
}
