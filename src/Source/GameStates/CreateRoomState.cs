/*
 * Runs the room creation page. On first entry the controller is built once, with back, rename and
 * create handlers; each entry then assigns a fresh random room name and pushes the page. Create
 * builds room options from the page's name and arena type, a neutral faction and the active stat
 * version, then hands a new room to the parent realm state. Back leaves the state and pops the
 * page.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Net;

namespace RALRENOR.GameStates
{
    public class CreateRoomState : GameState
    {
        public CreateRoomController ControllerPrefab;
        public GameState ReturnState;

        private CreateRoomController m_controller;

        protected override void _onEnterState ()
        {
            if (m_controller == null)
            {
                m_controller = Instantiate(ControllerPrefab);
                m_controller.AddEventHandler(CreateRoomController.Event.BackButtonPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(CreateRoomController.Event.ChangeRoomNamePressed, _onChangeRoomNamePressed);
                m_controller.AddEventHandler(CreateRoomController.Event.CreateRoomPressed, _onCreateRoomActionInvoked);
            }
            // A new random name is assigned on every entry, not only when the controller is first
            // built.
            m_controller.RoomName = Room.GetRandomRoomName();
            MainUI.Instance.PaperScroll.PushPage(m_controller);
        }

        protected override void _onUpdateState (float delta)
        {
        }

        private void _onCreateRoomActionInvoked (Controller controller)
        {
            // Presses are ignored while this state's object is inactive, because the controller
            // persists between visits.
            if (!gameObject.activeInHierarchy)
                return;
            var creationOptions = new RoomCreationOptions(m_controller.RoomName, Faction.Neutral, GoogleSheetDatabase.ActiveStatVersion, m_controller.ArenaType);
            InRealmState realmState = ParentState as InRealmState;
            // Nothing happens when the parent state is not an InRealmState.
            if (realmState != null)
                realmState.SwitchToActiveRoomState(new Room(creationOptions), new GameModes.VersusMatchSettings(0.5f, Faction.Human, false), false, false, false, false);
        }

        private void _onBackButtonPressed (Controller source)
        {
            if (!gameObject.activeInHierarchy)
                return;

            ParentState.SwitchState(ReturnState);
            MainUI.Instance.PaperScroll.PopPage();
        }

        private void _onChangeRoomNamePressed (Controller source)
        {
            // Guards a press arriving before the controller exists.
            if (m_controller == null)
                return;
            m_controller.RoomName = Room.GetRandomRoomName();
        }
    }
}
