/*
 * A modal page listing the other players in the current room, with per-player and mute-all voice
 * muting. Awake builds the list controller from a prefab and gives it the per-player mute handler.
 * Init pushes this page onto the given scroll and fills the list, and Init must run first because
 * AddPlayer passes m_myScroll to each entry. Update clears and rebuilds the list every RefreshTime
 * seconds. The page subscribes once to the room's god-removed event so that departures leave the
 * list straight away, and OnDestroy unsubscribes. A failed friends fetch is retried through
 * PlayfabRetryer, and a successful one reconciles the list against friends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RALRENOR.Net;
using RALRENOR.GameStates;
using SSTP;

namespace RALRENOR.UI.Controllers
{
    public class PlayersInArenaController : FriendUpdateController
    {
        public enum Event
        {
            BackButtonPressed,
            MuteMePressed,
            MuteAllPressed
        }
        /// <summary>
        /// Seconds between full list rebuilds in Update.
        /// </summary>
        public float RefreshTime = 1.0f;
        public GameObject PlayerListControllerPrefab;
        public GameObject PlayerInfoPrefab;
        public Button MuteAllButton;
        public Button BackButton;
        public RectTransform PlayerListContainer;
        private PlayerListController m_playerListController;
        /// <summary>
        /// Accumulates frame time until it passes RefreshTime.
        /// </summary>
        private float m_refreshTimer;
        private PaperScroll m_myScroll;

        public override void Awake()
        {
            base.Awake();
            if (MuteAllButton != null)
            {
                MuteAllButton.onClick.AddListener(_muteAllPressed);
            }
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            // PlayerListContainer must be assigned, and the prefab must carry a
            // PlayerListController, or the calls below fail.
            GameObject pg = GameObject.Instantiate(PlayerListControllerPrefab, PlayerListContainer.transform);
            m_playerListController = pg.GetComponent<PlayerListController>();
            m_playerListController.SetPlayerActionInvokedHandler(_muteGodHandler);
            m_playerListController.Show();
        }

        public void Init(PaperScroll scroll)
        {
            m_myScroll = scroll;
            m_myScroll.PushPage(this);
            _addPlayersInArena();
        }

        public void Update()
        {
            base.Update();
            m_refreshTimer += Time.deltaTime;

            // The comparison is strictly greater, and the timer resets to 0, so any overshoot is
            // dropped. At 60 frames per second and RefreshTime 1.0, the rebuild happens on frame
            // 61.
            if (m_refreshTimer > RefreshTime)
            {
                m_refreshTimer = 0;
                _addPlayersInArena(true);
            }
        }

        protected override void _onGetFriendsCallback(bool state)
        {
            // On failure, the same friends request is handed to the retryer with this method as
            // its callback, so retries repeat until one succeeds.
            if (!state)
            {
                SingletonBehaviour<PlayfabRetryer>.Instance.Retry(() => SingletonBehaviour<FriendsManager>.Instance.GetFriends(_onGetFriendsCallback, false, true));
            }
            else
            {
                m_playerListController.ReconcileGodAndFriends();
            }
        }

        public override void OnDestroy()
        {
            // Removes only the handler that _addPlayersInArena added. Without this, the room would
            // keep calling into a destroyed page.
            Room room = ActiveRoomState.Instance.Room;
            if (room != null)
            {
                room.OnGodRemoved -= _onGodRemovedFromRoom;
            }
        }

        /// <summary>
        /// Clears and re-adds every god in the room except the local player's. When there is no
        /// room, nothing changes and no handler is subscribed.
        /// </summary>
        private void _addPlayersInArena(bool refresh = false)
        {
	        Room room = ActiveRoomState.Instance.Room;
	        if (room != null)
	        {
		        m_playerListController.RemoveAllGods();

		        // Go through all the gods in the room and add the ones to the list that aren't the local
                // player.
		        for (int i = 0; i < room.Gods.Count; ++i)
		        {
			        var god = room.Gods[i];
			        if (god != Player.LocalPlayer.God)
			        {
				        AddPlayer(god);
			        }
		        }

		        // The periodic refresh passes true, so the removal handler is subscribed only on
		        // the first fill and does not pile up once per second.
		        if (!refresh)
		        {
			        room.OnGodRemoved += _onGodRemovedFromRoom;
		        }
	        }
        }

        public void AddPlayer(God god)
        {
            m_playerListController.AddPlayer(god, PlayerInfoPrefab, m_myScroll);
        }

        void _onGodRemovedFromRoom(God god)
        {
            RemovePlayer(god);
        }

        public void RemovePlayer(God god)
        {
            m_playerListController.RemovePlayer(god);
        }

        public void AddEventHandler(Event evt, System.Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public override bool IsModal()
        {
            return true;
        }

        public override void OnBackPressed()
        {
            _close();
        }

        /// <summary>
        /// Toggles the chosen god's voice, so a second press unmutes them.
        /// </summary>
        void _muteGodHandler(God god)
        {
            god.VoiceSource.enabled = !god.VoiceSource.enabled;
        }
        /// <summary>
        /// Disables the voice on every god in the room that has a voice source. It then refreshes
        /// the mute display in the list and fires MuteAllPressed last, so handlers see the final
        /// state.
        /// </summary>
        private void _muteAllPressed()
        {
            Room room = ActiveRoomState.Instance.Room;
            if (room != null)
            {
                for (int i = 0; i < room.Gods.Count; ++i)
                {
                    var god = room.Gods[i];

                    if (god.VoiceSource != null)
                    {
                        god.VoiceSource.enabled = false;
                    }
                }
            }

            _refreshGodMutes();
            _triggerHandlerIfPresent((int)Event.MuteAllPressed);
        }

        private void _refreshGodMutes()
        {
            m_playerListController.RefreshGodMutes();
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }
    }
}
