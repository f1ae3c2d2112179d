/*
 * Runs the pause menu. Awake wires each assigned button to a private handler that fires an Event
 * to subscribers added through AddEventHandler. Each Update first runs the actions queued with
 * AddOnUpdate, then enables forfeit and restart only while a game is in progress and the local
 * player's god is not a spectator. Quit and forfeit presses are ignored while the game manager is
 * changing arenas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class PauseController : FriendUpdateController
	{
		public enum Event
		{
			ResumePressed,
			ForfeitPressed,
			QuitToRealmPressed,
			PlayerPressed,
			VideoPressed,
			AudioPressed,
			SettingsPressed,
			RestartPressed
		}

		public Button ResumeButton;
		public Button ForfeitButton;
		public Button RestartButton;
		public Button QuitRoomButton;
		public Button PlayersButton;
		public Button VideoButton;
		public Button AudioButton;
		public Button SettingsButton;
		public TMPro.TextMeshProUGUI ForfeitOrRestartText;
		public NewFriendsNotification NewFriendsNotification;

		/// <summary>
		/// Per-frame callbacks, run in insertion order; nothing in this class removes them.
		/// </summary>
		private List<System.Action> m_onUpdateActions = new List<System.Action>();

		public override void Awake()
		{
			base.Awake();

			if (ResumeButton != null)
			{
				ResumeButton.onClick.AddListener(_resumePressed);
			}
			if (ForfeitButton != null)
			{
				ForfeitButton.onClick.AddListener(_forfeitPressed);
			}
			if (RestartButton != null)
			{
				RestartButton.onClick.AddListener(_restartPressed);
			}
			if (QuitRoomButton != null)
			{
				QuitRoomButton.onClick.AddListener(_quitToRealmPressed);
			}
			if (PlayersButton != null)
			{
				PlayersButton.onClick.AddListener(_playersPressed);
			}
			if (VideoButton != null)
			{
				VideoButton.onClick.AddListener(_videoPressed);
			}
			if (AudioButton != null)
			{
				AudioButton.onClick.AddListener(_audioPressed);
			}
			if (SettingsButton != null)
			{
				SettingsButton.onClick.AddListener(_comfortSettingsPressed);
			}

			if (this.NewFriendsNotification)
			{
				this.NewFriendsNotification.ReconcilRoomGods = true;
			}

			// The video button is disabled at wake unless the current user's UnlockButtons is set.
			if (!UserInfo.Current.UnlockButtons && VideoButton)
			{
				UIUtil.DisableSelectable(VideoButton);
			}
		}

		public override void Update()
		{
			base.Update();
			
			// Unlike foreach, an index loop lets an action add another action without throwing,
			// because Count is re-read on each pass; the new action runs in the same frame.
			for (int actionIx = 0; actionIx < m_onUpdateActions.Count; ++actionIx)
			{
				m_onUpdateActions[actionIx].Invoke();
			}

			bool enableForfeitOrRestart = false;
			RALRENOR.Net.GameManager gameManager = RALRENOR.Net.GameManager.Instance;
			// All four conditions must hold; a missing game manager or god leaves both buttons
			// disabled.
			if (gameManager != null && gameManager.IsGameInProgress() && Player.LocalPlayer.God != null && !Player.LocalPlayer.God.IsSpectator())
			{
				enableForfeitOrRestart = true;
			}

			UIUtil.EnableSelectable(ForfeitButton, enableForfeitOrRestart);
			if (RestartButton != null)
			{
				UIUtil.EnableSelectable(RestartButton, enableForfeitOrRestart);
			}
		}

		public override bool IsModal()
		{
			return true;
		}

		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		void _resumePressed()
		{
			_triggerHandlerIfPresent((int)Event.ResumePressed);
		}

		void _quitToRealmPressed()
		{
			// A quit during an arena change is dropped without firing the event.
			if(RALRENOR.Net.GameManager.Instance != null && RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.ChangingArenas)
			{
				return;
			}

			_triggerHandlerIfPresent((int)Event.QuitToRealmPressed);
		}

		void _forfeitPressed()
		{
			if(RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.ChangingArenas)
			{
				return;
			}

			_triggerHandlerIfPresent((int)Event.ForfeitPressed);
		}

		void _restartPressed()
		{
			_triggerHandlerIfPresent((int)Event.RestartPressed);
		}

		void _playersPressed()
		{
			_triggerHandlerIfPresent((int)Event.PlayerPressed);
		}

		void _videoPressed()
		{
			_triggerHandlerIfPresent((int)Event.VideoPressed);
		}

		void _audioPressed()
		{
			_triggerHandlerIfPresent((int)Event.AudioPressed);
		}

		protected void _comfortSettingsPressed()
		{
			_triggerHandlerIfPresent((int)Event.SettingsPressed);
		}

		public void AddOnUpdate(System.Action action, bool callNow)
		{
			m_onUpdateActions.Add(action);
			// With callNow the action runs immediately as well as on every later Update.
			if (callNow)
			{
				action.Invoke();
			}
		}
	}
}
