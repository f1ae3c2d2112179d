/*
 * Shows a player announcement on the paper scroll. On entry it reuses or lazily creates a single
 * controller, fills it with the announcement at index 0 and pushes it. Pressing next or OK
 * acknowledges that announcement on the current profile, clears every scroll page and switches the
 * parent to MainMenuState. It then clears the static EnteringFromGameBegin flag.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;

namespace RALRENOR.GameStates
{
    public class AnnouncementsState : GameState
    {
        /// <summary>
        /// Static, so it is shared by every instance. It starts true and becomes false after the
        /// first acknowledgement.
        /// </summary>
        public static bool EnteringFromGameBegin = true;

        public AnnouncementsController ControllerPrefab;

        [Required] public MainMenuState MainMenuState;
        private AnnouncementsController m_controller;
        /// <summary>
        /// Holds the shown announcement's ID, so the acknowledgement targets the announcement that
        /// was displayed.
        /// </summary>
        private int m_currAnnouncementID;

        protected override void _onEnterState()
        {
            // The controller and its handler are created once and kept across entries, so the
            // handler is registered only once.
            if (m_controller == null)
            {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(AnnouncementsController.Event.NextOrOkPressed, _onNextOrOkPressed);
            }

            _showAnnouncement(0);
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        private void _showAnnouncement(int idx)
        {
            // Precondition: the config's Announcements list must have an entry at idx.
            m_currAnnouncementID = PlayfabConfig.Config.Announcements[idx].ID;
            m_controller.SetAnnouncementBody(PlayfabConfig.Config.Announcements[idx].Body);
        }

        private void _onNextOrOkPressed(Controller cnt)
        {
            PlayerProfile.CurrentPlayer.AcknowledgeAnnouncement(m_currAnnouncementID);

            MainUI.Instance.PaperScroll.ClearPages();
            ParentState.SwitchState(MainMenuState);
            EnteringFromGameBegin = false;
        }

        protected override void _onUpdateState(float delta)
        {
        }

        protected override void _onExitState()
        {
        }
    }
}
