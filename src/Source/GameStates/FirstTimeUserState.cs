/*
 * Asks a first-time player a yes-or-no question. Entering pushes the page and immediately clears
 * the first-time flag and saves settings, so the flag is cleared before either answer is given.
 * Yes switches to YesState. No goes to the announcements state when the remote config reports an
 * unseen announcement, clearing all pages first; otherwise it pops the page and switches to
 * NoState.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class FirstTimeUserState : GameState
    {
        public FirstTimeUserController ControllerPrefab;
        public GameState NoState;
        public GameState YesState;
        public GameState AnnouncementsState;

        private FirstTimeUserController m_controller;

        protected override void _onEnterState ()
        {
            if (m_controller == null)
            {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(FirstTimeUserController.Event.YesButtonPressed, _onYesButtonPressed);
                m_controller.AddEventHandler(FirstTimeUserController.Event.NoButtonPressed, _onNoButtonPressed);
            }
            MainUI.Instance.PaperScroll.PushPage(m_controller);
            // Cleared and saved on entry, before the player answers.
            PlayerProfile.CurrentPlayer.FirstTimeUser = false;
            PlayerProfile.CurrentPlayer.SaveAllSettings();
        }

        private void _onYesButtonPressed (Controller controller)
        {
            if (!gameObject.activeInHierarchy)
                return;
            ParentState.SwitchState(YesState);
        }

        private void _onNoButtonPressed (Controller controller)
        {
            if (!gameObject.activeInHierarchy)
                return;
 
             // With no loaded config, the else branch runs.
             if (PlayfabConfig.Config != null && PlayfabConfig.Config.HasUnseenAnnouncement(PlayerProfile.CurrentPlayer.LastAnnouncementSeen))
            {
                // All pages are cleared here, rather than popping just one, before showing
                // announcements.
                MainUI.Instance.PaperScroll.ClearPages();
                ParentState.SwitchState(AnnouncementsState);
            }
            else
            {
                MainUI.Instance.PaperScroll.PopPage();
                ParentState.SwitchState(NoState);
            }
        }
    }
}
