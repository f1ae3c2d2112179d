/*
 * A paged list of rooms that reuses a fixed pool of RoomInfoController rows. m_rooms holds every
 * room in sort order, and _viewPage maps the chosen page onto the rows, hiding any that are left
 * over. Adding or removing a room updates the scrollbar step count. Sort orders rooms by the
 * columns tracked in m_sortHelper, and the flip methods reverse one column and re-sort. A row's
 * action button calls the handler set through SetRoomActionInvokedHandler with that row's room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.Net;

namespace RALRENOR.UI.Controllers
{
    public class RoomListController : PagedListController
    {
        /// <summary>
        /// Count is not a real column. It sizes the sort helper.
        /// </summary>
        enum SortColumn
        {
            NumPlayers,
            RoomName,

            Count
        }

        public RectTransform ContentContainer;
        List<Room> m_rooms = new List<Room>();
        System.Action<Room> m_roomChosenHandler;
        ColumnSortHelper m_sortHelper = new ColumnSortHelper((int)SortColumn.Count);

        public string ActionButtonText
        {
            get; set;
        }

        public override int NumItems
        {
            get
            {
                return m_rooms.Count;
            }
        }

        /// <summary>
        /// Only creates rows beyond those already pooled and never removes any. The label text is
        /// copied at creation, so a later change to ActionButtonText does not reach existing rows.
        /// </summary>
        protected override void _updateItemsPerPage()
        {
            for (int i = m_infoControllers.Count; i < ItemsPerPage; ++i)
            {
                RoomInfoController infoController = GameObject.Instantiate<GameObject>(InfoPrefab, ContentContainer).GetComponent<RoomInfoController>();
                infoController.ButtonText = ActionButtonText;
                infoController.AddEventHandler(RoomInfoController.Event.ActionButtonPressed, _onRoomActionInvoked);

                m_infoControllers.Add(infoController);
            }
        }

        /// <summary>
        /// The item is added before the base call and before the scrollbar update, so both see the
        /// new count.
        /// </summary>
        public override void AddItem(object obj)
        {
            Room room = obj as Room;
            m_rooms.Add(room);

            base.AddItem(room);

            ScrollbarIncrementer.CurrentNumElements = _getListCount(m_rooms.Count);
            ScrollbarIncrementer.SetupStep();
        }

        /// <summary>
        /// Hides the first visible row that shows this room, then drops the room from the list. The
        /// base RemoveItem is not called here.
        /// </summary>
        public override void RemoveItem(object obj)
        {
            Room room = obj as Room;

            for (int i = 0; i < m_infoControllers.Count; ++i)
            {
                RoomInfoController controller = m_infoControllers[i] as RoomInfoController;
                if (controller.Room == room)
                {
                    controller.Hide();
                    break;
                }
            }

            m_rooms.Remove(room);

            ScrollbarIncrementer.CurrentNumElements = _getListCount(m_rooms.Count);
            ScrollbarIncrementer.SetupStep();
        }

        /// <summary>
        /// Updates every row that shows this room, writing its remote player count.
        /// </summary>
        public void RefreshRoom(Room room)
        {
            for (int i = 0; i < m_infoControllers.Count; i++)
            {
                RoomInfoController controller = m_infoControllers[i] as RoomInfoController;
                if (controller.Room == room)
                {
                    int count = room.RemoteNumPlayers;
                    controller.NumPlayersTextField.text = count.ToString();
                }
            }
        }

        // returns true if now sorted in descending order
        public bool FlipArenaSort()
        {
            const SortColumn index = SortColumn.RoomName;
            return _flipSortColumn(index);
        }

        // returns true if now sorted in descending order
        public bool FlipNumPlayersSort()
        {
            const SortColumn index = SortColumn.NumPlayers;
            return _flipSortColumn(index);
        }

        private bool _flipSortColumn(SortColumn sortColumns)
        {
            bool descending = m_sortHelper.FlipSort((int)sortColumns);
            Sort();
            return descending;
        }

        public override void Sort()
        {
            // Walks the helper's columns from the last position to the first, and the first column
            // whose comparison is non-zero decides. A descending column swaps the operands. For
            // example, with NumPlayers descending and rooms of 3 and 5 players, 5 is compared with
            // 3, giving a positive value, so the 5-player room sorts first.
            m_rooms.Sort(
                    delegate (Room r1, Room r2)
                    {
                            for (int i = m_sortHelper.NumColumn - 1; i >= 0; --i)
                            {
                                SortColumn sortCol = (SortColumn)m_sortHelper.SortColumn(i);
                                bool desc = m_sortHelper.SortDescending((int)sortCol);
                                Room primary = desc ? r2 : r1;
                                Room secondary = desc ? r1 : r2;

                                int value = 0;
                                if (sortCol == SortColumn.NumPlayers)
                                {
                                    value = primary.RemoteNumPlayers.CompareTo(secondary.RemoteNumPlayers);
                                }
                                if (sortCol == SortColumn.RoomName)
                                {
                                    value = primary.Name.CompareTo(secondary.Name);
                                }

                                if (value != 0)
                                {
                                    return value;
                                }
                            }

                            return 0;
                    });
            // The base Sort runs after m_rooms is reordered.
            base.Sort();
        }

        public void DebugRemoveRoom()
        {
            if (m_rooms.Count > 0)
            {
                RemoveItem(m_rooms[0]);
            }
        }

        public void SetRoomActionInvokedHandler(System.Action<Room> handler)
        {
            m_roomChosenHandler = handler;
        }

        /// <summary>
        /// The count is first set from NumPlayers, then RefreshRoom overwrites it with
        /// RemoteNumPlayers. A room whose StatVersion differs from the active one is tinted as an
        /// error.
        /// </summary>
        void _setRoomControllerRoom(Room room, InfoController infoController)
        {
            RoomInfoController controller = infoController as RoomInfoController;
            controller.SetRoom(room);
            controller.NumPlayersTextField.text = (room.NumPlayers).ToString();
            if (room.StatVersion != GoogleSheetDatabase.ActiveStatVersion)
            {
                controller.ToggleErrorColors();
            }
            else
            {
                controller.ToggleOkColors();
            }
            
            RefreshRoom(room);

            controller.Show();
        }

        protected override void _viewPage(int pageIdx)
        {
            base._viewPage(pageIdx);
            
            for (int i = 0; i < m_infoControllers.Count; ++i)
            {
                // Row i on page p shows room p × ItemsPerPage + i. For example, page 2 with 5 rows
                // per page puts room 13 on row 3, if 13 is less than the room count.
                int globalIndex = (pageIdx * ItemsPerPage) + i;
                var infoController = m_infoControllers[i];

                // The i < ItemsPerPage check hides pooled rows left over after ItemsPerPage
                // shrinks, because the pool never shrinks.
                if (globalIndex < m_rooms.Count && i < ItemsPerPage)
                {
                    var room = m_rooms[globalIndex];
                    _setRoomControllerRoom(room, infoController);
                }
                else
                {
                    infoController.Hide();
                }
            }
            ScrollbarIncrementer.CurrentNumElements = _getListCount(m_rooms.Count);
            ScrollbarIncrementer.SetupStep();
        }

        private void _onRoomActionInvoked(Controller source)
        {
            RoomInfoController roomInfo = source as RoomInfoController;

            // Can't do anything if we can't find the corresponding room for the controller.
            if (roomInfo == null)
            {
                throw new System.Exception("_onRoomAction invoked but the invoking controller isn't a RoomInfoController");
            }

            // SetRoomActionInvokedHandler must have been called before any action button is
            // pressed, since the handler is invoked without a null check.
            m_roomChosenHandler(roomInfo.Room);
        }
    }
}
