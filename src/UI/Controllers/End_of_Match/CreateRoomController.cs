/*
 * Wires the create-room panel's buttons and arena-type toggles to numbered events that outside
 * code subscribes to through AddEventHandler. Button presses only raise those events through the
 * base Controller, and back navigation raises BackButtonPressed. Each toggle sets ArenaType from
 * its position among ArenaToggle's children. Setting RoomName also pushes the name into the
 * title's "NAME" localization parameter.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers {
    public class CreateRoomController : Controller {
        public enum Event { CreateRoomPressed, BackButtonPressed, ChangeRoomNamePressed }
        public enum eArenaType { Public, Private }

        public TextMeshProUGUI HeaderText;
        public TextMeshProUGUI TitleText;
        public Button BackButton;
        public Button ChangeRoomNameButton;
        public ToggleGroup ArenaToggle;
        public Button Createbutton;

        private string m_roomName;
        private eArenaType m_arenaType;

        private Toggle[] m_arenaTypeToggles;

        public string RoomName {
            get { return m_roomName; }
            // The title is updated only when TitleText is assigned, but the stored name changes
            // either way.
            set { if (TitleText != null) TitleText.SetLocParam("NAME", value); m_roomName = value; }
        }

        public eArenaType ArenaType {
            get { return m_arenaType; }
            set { m_arenaType = value; }
        }

        override public void Awake() {
            base.Awake();

            if (Createbutton) {
                Createbutton.onClick.AddListener(() => { _createRoomPressed(); });
            }

            if (BackButton != null)
                BackButton.onClick.AddListener(OnBackPressed);

            if (ChangeRoomNameButton != null)
                ChangeRoomNameButton.onClick.AddListener(_changeRoomNamePressed);

            // Child order fixes the mapping to eArenaType: child 0 is Public and child 1 is
            // Private. ArenaToggle must be assigned and hold at least one Toggle, or the indexing
            // below throws.
            m_arenaTypeToggles = ArenaToggle.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < m_arenaTypeToggles.Length; ++i) {
                // The for-loop variable is shared by all iterations, so each listener captures its
                // own copy of the index.
                int i1 = i;
                m_arenaTypeToggles[i].onValueChanged.AddListener((bool b) => { _onArenaToggle(i1, b); });
            }

            // If this toggle was off, switching it on fires its listener and sets ArenaType to the
            // first enum value.
            m_arenaTypeToggles[0].isOn = true;
        }

        public override void OnBackPressed() {
            _close();
        }

        private void _close() {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        public override bool IsModal() { return true; }

        /// <summary>
        /// Only the toggle that turns on updates ArenaType. The one turning off in the group is
        /// ignored, so the order of callbacks doesn't matter.
        /// </summary>
        private void _onArenaToggle(int index, bool value) {
            if (value) {
                ArenaType = (eArenaType)index;
            }
        }

        /// <summary>
        /// The event is cast to its int value because the base registry is keyed by int, the same
        /// key the trigger calls below use.
        /// </summary>
        public void AddEventHandler(Event evt, Action<Controller> handler) {
            _addEventHandler((int)evt, handler);
        }
        private void _createRoomPressed() {
            _triggerHandlerIfPresent((int)Event.CreateRoomPressed);
        }

        private void _changeRoomNamePressed() {
            _triggerHandlerIfPresent((int)Event.ChangeRoomNamePressed);
        }
    }
}
