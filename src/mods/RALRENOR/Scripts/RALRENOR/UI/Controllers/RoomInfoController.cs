/*
 * One row in the room list, showing a room's name, its player count and an action button. SetRoom
 * stores the room and writes its name. Update rewrites the count text only when the room's remote
 * player count differs from the value last written. The action button raises ActionButtonPressed
 * for the owning list. The colour methods tint the name, the count and the button to the palette
 * colour closest to black or to red.
 */
using System;
using UnityEngine;
using RALRENOR.Net;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
namespace RALRENOR.UI.Controllers
{
    public class RoomInfoController : InfoController
    {
        public enum Event
        {
            ActionButtonPressed,
        }
        public TextMeshProUGUI RoomNameTextField;
        public TextMeshProUGUI NumPlayersTextField;
        public TextMeshProUGUI ActionButtonText;
        public Button ActionButton;
        public LocalizationParamsManager ParamsManager;
        public UIColorPalette ColorPalette;
       /// <summary>
       /// Starts at -1, so the first Update after a room is set writes the count. For example, a
       /// count of 0 differs from -1 and is written.
       /// </summary>
       private int m_lastKnownNumPlayersAndSpec;
        public Room Room { get; private set; }


        /// <summary>
        /// The setter fills the "ACTION" parameter of the localisation manager, which then produces
        /// the label. The getter reads the label as shown, and returns "unknown" when no label is
        /// assigned.
        /// </summary>
        public string ButtonText
        {
            get
            {
                if (!ActionButtonText)
                    return "unknown";
                return ActionButtonText.text;
            }
            set
            {
                ParamsManager.SetParameterValue("ACTION", value, true);
            }
        }

        public override void Awake()
        {
            base.Awake();

            if (ActionButton != null)
            {
                ActionButton.onClick.AddListener(_actionButtonPressed);
            }
            m_lastKnownNumPlayersAndSpec = -1;
        }

        public void SetRoom(Room room)
        {
            this.Room = room;

            RoomNameTextField.text = room.Name;
        }

        public override void Update()
        {
            // Writing only on change avoids rebuilding the text mesh every frame. With a count of
            // 4 that stays at 4, the text is set once.
            if(this.Room != null)
            {                
                int curr = this.Room.RemoteNumPlayers;
                if(m_lastKnownNumPlayersAndSpec != curr)
                {
                    NumPlayersTextField.text = (curr).ToString();
                    m_lastKnownNumPlayersAndSpec = curr;
                }
            }
        }

        public void SetActionButtonText(string text)
        {
            if (ActionButtonText != null)
            {
                ActionButtonText.text = text;
            }
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        /// <summary>
        /// Passes the palette entry closest to black to _setColors, despite the local variable's
        /// name.
        /// </summary>
        public void ToggleOkColors()
        {
            Color scrollRed = ColorPalette.FindClosest(Color.black);
            _setColors(scrollRed);
        }

        public void ToggleErrorColors()
        {
            Color scrollRed = ColorPalette.FindClosest(Color.red);
            _setColors(scrollRed);
        }

        /// <summary>
        /// Reads the shown texts, so the result reflects the last values written to the display.
        /// </summary>
        public override string ToString()
        {
            return RoomNameTextField.text + " np:" + NumPlayersTextField.text;
        }

        void _setColors(Color scrollRed)
        {
            RoomNameTextField.color = scrollRed;
            NumPlayersTextField.color = scrollRed;
            ActionButton.image.color = scrollRed;
        }

        void _actionButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.ActionButtonPressed);
        }
    }
}
