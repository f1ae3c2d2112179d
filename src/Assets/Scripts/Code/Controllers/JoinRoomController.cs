/*
 * Drives a modal room-browser screen. Awake wires each assigned button to raise one of the
 * numbered events for outside handlers, then spawns a room-list child from a prefab under the
 * container. Room add, remove and refresh calls, sorting and sort flips are all forwarded to that
 * child, and a flip also swaps the arrow sprite beside its column. A room-action handler set
 * before the child exists is parked and handed over once Awake creates it. The inspector-only
 * debug methods fill the list with generated rooms.
 */
using RALRENOR.Net;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace RALRENOR.UI.Controllers
{
    public class JoinRoomController : Controller
    {
        /// <summary>
        /// Each member is cast to int and passed to the base registration and trigger calls, so
        /// each member needs its own value.
        /// </summary>
        public enum Event
        {
            BackButtonPressed = 0,
            CreateRoomPressed = 1,
            RefreshButtonPressed = 2,
            SortArenaNames = 3,
            SortNumPlayers = 4,
            FindFriendButtonPressed = 5
        }

        public GameObject RoomListControllerPrefab;
        public Sprite SortDescendingSprite;
        public Sprite SortAscendingSprite;
        public Button CreateRoomButton;
        public Button FindFriendsButton;
        public Button BackButton;
        public Button RefreshButton;
        public Button SortArenaNamesButton;
        public Button SortNumPlayersButton;
        public RectTransform RoomListContainer;
        public Image ArenaNameSortImage;
        public Image NumPlayerSortImage;

        RoomListController m_roomListController;
        /// <summary>
        /// Holds a handler given to SetRoomActionInvokedHandler before Awake has built the room
        /// list; Awake applies it and then clears it.
        /// </summary>
        System.Action<Room> m_pendingHandler;

        // Unity Methods:

        public override void Awake()
        {
            base.Awake();

            // Every button is optional; an unassigned one means its event is never raised by a
            // click.
            if (CreateRoomButton != null)
            {
                CreateRoomButton.onClick.AddListener(_createRoomPressed);
            }

            if (BackButton != null)
            {
                // Routing the click through the OnBackPressed override means a click and any other
                // caller of that override raise the same BackButtonPressed event.
                BackButton.onClick.AddListener(OnBackPressed);
            }

            if (RefreshButton != null)
            {
                RefreshButton.onClick.AddListener(_refreshButtonPressed);
            }

            if (SortArenaNamesButton != null)
            {
                SortArenaNamesButton.onClick.AddListener(_sortArenaNamesButtonPressed);
            }

            if (SortNumPlayersButton != null)
            {
                SortNumPlayersButton.onClick.AddListener(_sortNumPlayersButtonPressed);
            }

            if( FindFriendsButton != null )
            {
                FindFriendsButton.onClick.AddListener(_findFriendsButtonPressed);
            }

            // The prefab and container must both be assigned, and the prefab must carry a
            // RoomListController, because the result is used without a null check.
            m_roomListController = Instantiate(RoomListControllerPrefab, RoomListContainer.transform).GetComponent<RoomListController>();
            m_roomListController.ActionButtonText = I2.Loc.ScriptLocalization.MNU_Play;
            // Hands over a handler that arrived before this point, so callers may register before
            // or after Awake.
            if (m_pendingHandler != null)
            {
                m_roomListController.SetRoomActionInvokedHandler(m_pendingHandler);
            }
            // Cleared so that later SetRoomActionInvokedHandler calls go straight to the child
            // instead of being parked.
            m_pendingHandler = null;
            m_roomListController.Show();
        }

        /// <summary>
        /// AddRoom, RemoveRoom, RefreshRoom and the sort methods assume Awake has already run;
        /// before that the child reference is null.
        /// </summary>
        public void AddRoom(Room room)
        {
            m_roomListController.AddItem(room);
        }

        public void RemoveRoom(Room room)
        {
            m_roomListController.RemoveItem(room);
        }


        /// <summary>
        /// The Sirenix [Button] attribute exposes this in the inspector; it adds one room with a
        /// fixed name and the given stat version.
        /// </summary>
        [Button]
        public void DebugAddRoom(int roomVersion)
        {
            Room room = new Room(new RoomCreationOptions("test", Faction.Human));
            room.StatVersion = roomVersion;
            m_roomListController.AddItem(room);
        }

        [Button]
        public void DebugAddRooms(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Room room = new Room(new RoomCreationOptions(Room.GetRandomRoomName(), Faction.Human));
                // Random.Range with ints excludes the upper bound, so it yields 0 to 4, and 0
                // comes up about one time in five; those rooms get stat version 0 and the rest the
                // active version.
                room.StatVersion = (UnityEngine.Random.Range(0, 5) == 0 ? 0 : GoogleSheetDatabase.ActiveStatVersion);
                // The integer range 1 to 5 gives player counts from 1 to 4.
                room.RemoteNumPlayers = UnityEngine.Random.Range(1, 5);
                m_roomListController.AddItem(room);
            }
        }

        [Button]
        public void DebugRemoveRooms(int count = 1)
        {
            for( int i = 0; i < count; i++ )
            {
                m_roomListController.DebugRemoveRoom();
            }
        }

        public void RefreshRoom(Room room)
        {
            m_roomListController.RefreshRoom(room);
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        /// <summary>
        /// Forwards at once if the child exists; otherwise it parks the handler, and a second call
        /// before Awake replaces the first.
        /// </summary>
        public void SetRoomActionInvokedHandler(System.Action<Room> handler)
        {
            if (m_roomListController != null)
            {
                m_roomListController.SetRoomActionInvokedHandler(handler);
            }
            else
            {
                m_pendingHandler = handler;
            }
        }

        public override bool IsModal() { return true; }

        // Controller Methods:
        public override void OnBackPressed()
        {
            _close();
        }

        public void SortRoomList()
        {
            m_roomListController.Sort();
        }

        /// <summary>
        /// FlipArenaSort reports the new direction; for example, true means the list is now
        /// descending, so the descending sprite is shown.
        /// </summary>
        public void FlipArenaSortRoomList()
        {

            bool isDescending = m_roomListController.FlipArenaSort();
            if (isDescending)
            {
                ArenaNameSortImage.sprite = SortDescendingSprite;
            }
            else 
            {
                ArenaNameSortImage.sprite = SortAscendingSprite;
            }
        }

        public void FlipNumPlayersSortRoomList()
        {
            bool isDescendingForNumPlayers = m_roomListController.FlipNumPlayersSort();
            if (isDescendingForNumPlayers)
            {
                NumPlayerSortImage.sprite = SortDescendingSprite;
            }
            else
            {
                NumPlayerSortImage.sprite = SortAscendingSprite;
            }
        }

        /// <summary>
        /// These private handlers only raise events; the sort buttons themselves never reorder the
        /// list, so that happens only when an outside handler calls SortRoomList or a Flip method.
        /// </summary>
        void _createRoomPressed()
        {
            _triggerHandlerIfPresent((int)Event.CreateRoomPressed);
        }

        void _refreshButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.RefreshButtonPressed);
        }

        void _sortArenaNamesButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.SortArenaNames);
        }

        void _sortNumPlayersButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.SortNumPlayers);
        }

        /// <summary>
        /// Hides nothing itself; it only raises BackButtonPressed.
        /// </summary>
        void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        void _findFriendsButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.FindFriendButtonPressed);
        }
    }
}
