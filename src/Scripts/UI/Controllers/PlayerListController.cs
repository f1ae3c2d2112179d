/*
 * Keeps the rows of a player list. AddPlayer builds a PlayerInfoController from a prefab for each
 * god that has a voice source and fills it with mute and friend state. Each row's mute press is
 * forwarded as its god to the handler set by SetPlayerActionInvokedHandler. The refresh methods
 * resync every row's mute and friend display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
	public class PlayerListController : Controller
	{
		public RectTransform ContentContainer;

		private List<PlayerInfoController> m_playerControllers = new List<PlayerInfoController>();

		private System.Action<God> m_playerChosenHandler;

		public void AddPlayer(God god, GameObject playerInfoPrefab, PaperScroll scroll)
		{
			if (god.VoiceSource == null)
			{
				return;
			}

			PlayerInfoController playerInfoController = Instantiate(playerInfoPrefab, ContentContainer).GetComponent<PlayerInfoController>();
			// A row starts muted when the god's voice source is disabled.
			playerInfoController.Init(god, !god.VoiceSource.enabled, scroll);
			playerInfoController.AddEventHandler(PlayerInfoController.Event.MuteButtonPressed, _onMuteActionInvoked);

			SSTP.SSTPFriend friend = SSTP.FriendsManager.Instance.GetFriend(god.GodID);
			playerInfoController.UpdateWithFriendData(friend);

			playerInfoController.Show(null);

			m_playerControllers.Add(playerInfoController);
		}

		public void RemovePlayer(God god)
		{
			for (int idx = 0; idx < m_playerControllers.Count; ++idx)
			{
				// Only the first row for this god is destroyed and removed.
				if (m_playerControllers[idx].God == god)
				{
					UnityEngine.Object.Destroy(m_playerControllers[idx].gameObject);
					m_playerControllers.RemoveAt(idx);
					break;
				}
			}
		}

		public void RemoveAllGods()
		{
			for (int i = 0; i < m_playerControllers.Count; ++i)
			{
				Destroy(m_playerControllers[i].gameObject);
			}

			m_playerControllers.Clear();
		}

		public void SetPlayerActionInvokedHandler(Action<God> handler)
		{
			m_playerChosenHandler = handler;
		}

		void _onMuteActionInvoked(Controller source)
		{
			PlayerInfoController playerInfo = source as PlayerInfoController;

			if (playerInfo == null)
			{
				throw new Exception("_onMuteAction invoked but the invoking controller isn't a PlayerInfoController");
			}

			// The handler must be set before any mute press, since it is called without a check.
			m_playerChosenHandler(playerInfo.God);
		}

		public void RefreshGodMutes()
		{
			for (int idx = 0; idx < m_playerControllers.Count; ++idx)
			{
				// Mute state is re-read as the inverse of each god's voice source enabled flag.
				m_playerControllers[idx].SetMute(!m_playerControllers[idx].God.VoiceSource.enabled);
			}
		}

		public void ReconcileGodAndFriends()
		{
			for (int idx = 0; idx < m_playerControllers.Count; ++idx)
			{
				SSTP.SSTPFriend friend = SSTP.FriendsManager.Instance.GetFriend(m_playerControllers[idx].God.GodID);
				m_playerControllers[idx].UpdateWithFriendData(friend);
			}
		}
	}
}
