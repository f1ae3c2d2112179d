/*
 * Base state that mirrors the Photon room list into a local list of Room objects and reports each
 * change through virtual hooks. Entry schedules the first poll 0.5 seconds out. After that, the
 * list is polled every 2 seconds while AutoRefresh is on; with AutoRefresh off, polling continues
 * only until a poll sees at least four rooms. Each poll matches rooms by name: unknown rooms are
 * built from their custom properties and added, known ones are updated and refreshed, and local
 * rooms missing from the poll are removed. Subclasses can also call _updateRoomList directly.
 */
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR.GameStates
{

    public class RoomListState : GameState
    {
        public bool AutoRefresh = true;

        private List<Room> m_rooms = new List<Room>();
        private float m_timeUntilNextRoomUpdate = TIME_BETWEEN_ROOM_UPDATES;
        private const float TIME_BETWEEN_ROOM_UPDATES = 2.0f;
        /// <summary>
        /// Keeps the timer running with AutoRefresh off until enough rooms are seen, and only entry
        /// sets it back to true. Example: with AutoRefresh false, a poll finding 2 rooms keeps
        /// polling, while one finding 4 stops it.
        /// </summary>
        private bool m_waitingOnRooms = true;
        private const int MIN_ROOMS_BEFORE_AUTOREFRESH_ENABLED = 4;

        protected override void _onEnterState()
        {
            m_timeUntilNextRoomUpdate = 0.5f; // We want to quickly update rooms when we load into this screen.
            m_waitingOnRooms = true;
        }

        protected override void _onUpdateState(float delta)
        {
            if (AutoRefresh || m_waitingOnRooms) {
                m_timeUntilNextRoomUpdate -= delta;

                if (m_timeUntilNextRoomUpdate <= 0.0f) {
                    _updateRoomList();
                    m_timeUntilNextRoomUpdate = TIME_BETWEEN_ROOM_UPDATES;
                }
            }
        }

        protected void _updateRoomList()
        {
            RoomInfo[] roomInfo = PhotonNetwork.GetRoomList();

            if (roomInfo.Length >= MIN_ROOMS_BEFORE_AUTOREFRESH_ENABLED) {
                m_waitingOnRooms = false;
            }
            
            List<Room> roomsToAdd = new List<Room>();
            List<Room> roomsToRemove = new List<Room>();

            for (int i = 0; i < roomInfo.Length; i++) {
                RoomInfo remoteRoom = roomInfo[i];
                // Matching is by Name only.
                Room localRoom = m_rooms.FirstOrDefault(r => r.Name == remoteRoom.Name);

                if (localRoom == null) {
                    // We don't have this room yet.
                    object mapObject = remoteRoom.CustomProperties["map"];
                    // A room whose map property is a string is skipped and not tracked; otherwise
                    // the property is cast to Faction. StatVersion is set only when the room has a
                    // C2 property.
                    if (!(mapObject is string)) {
                        Room newRoom = new Room(new RoomCreationOptions(remoteRoom.Name, (Faction)mapObject));
                        if (remoteRoom.CustomProperties.ContainsKey("C2")) {
                            newRoom.StatVersion = (int)remoteRoom.CustomProperties["C2"];
                        }
                        newRoom.RemoteNumPlayers = remoteRoom.PlayerCount;
                        roomsToAdd.Add(newRoom);
                    }
                } else {
                    // We already have this room, refresh our data.
                    object mapObject = remoteRoom.CustomProperties["map"];
                    // A known room takes its map and player count from the latest poll, and then
                    // the subclass refreshes its view.
                    localRoom.Map = (Faction)mapObject;
                    localRoom.RemoteNumPlayers = remoteRoom.PlayerCount;
                    _refreshRoomInfo(localRoom);
                }
            }

            for (int i = 0; i < m_rooms.Count; i++) {
                Room localRoom = m_rooms[i];
                RoomInfo match = roomInfo.FirstOrDefault(r => r.Name == localRoom.Name);

                // Any local room absent from this poll is collected for removal.
                if (match == null) {
                    // We do not have this room anymore.
                    roomsToRemove.Add(localRoom);
                }
            }

            // Removals are applied before additions, and each change updates m_rooms before its
            // hook runs.
            for (int i = 0; i < roomsToRemove.Count; i++) {
                m_rooms.Remove(roomsToRemove[i]);
                _onRemoveRoom(roomsToRemove[i]);
            }

            for (int i = 0; i < roomsToAdd.Count; i++) {
                m_rooms.Add(roomsToAdd[i]);
                _onAddRoom(roomsToAdd[i]);
            }
        }

        /// <summary>
        /// These hooks are empty here; subclasses override them to update their views.
        /// </summary>
        protected virtual void _onRemoveRoom(Room room)
        {
            
        }

        protected virtual void _onAddRoom(Room room)
        {
            
        }

        protected virtual void _refreshRoomInfo(Room room)
        {
        }
    }
}
