/*
 * Shows the comfort settings page while in a realm. Entering instantiates the controller prefab,
 * wires its back button and handlers, and pushes it onto the main UI's page stack. Back saves all
 * player settings, switches the parent state to ReturnState and pops the page.
 */
using UnityEngine;
using RALRENOR.GameStates;

namespace RALRENOR.gameStates
{

public class InRealmComfortSettingsState : GameState
{
    public RALRENOR.UI.Controllers.ComfortSettingsController ComfortSettingsRealmNonVR;
    public GameState ReturnState;

    private RALRENOR.UI.Controllers.ComfortSettingsController m_controller;
    private ComfortSettingsHandlers m_comfortSettingsHandlers;

    #region Monobehaviour Lifecycle
    protected override void _onEnterState()
    {
        m_controller = GameObject.Instantiate(ComfortSettingsRealmNonVR);
        m_controller.AddEventHandler(RALRENOR.UI.Controllers.ComfortSettingsController.Event.BackPressed, _onBackButtonPressed);
        m_comfortSettingsHandlers = new ComfortSettingsHandlers(m_controller);

        RALRENOR.UI.MainUI.Instance.PaperScroll.PushPage(m_controller);
    }
    #endregion

    private void _onBackButtonPressed(RALRENOR.UI.Controllers.Controller source)
    {
        // Back presses are ignored while this state's object is inactive in the hierarchy.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        PlayerProfile.CurrentPlayer.SaveAllSettings();
        ParentState.SwitchState(ReturnState);
        RALRENOR.UI.MainUI.Instance.PaperScroll.PopPage(true);
    }
}
}
