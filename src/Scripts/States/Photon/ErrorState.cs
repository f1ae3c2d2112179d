/*
 * Shows an error page on the paper scroll. Callers set its title and message through SetTitle and
 * SetMessage, which may happen before the state is entered. The text is buffered and applied
 * during update once the page controller reports IsReady. The static Active flag is true from
 * entry until the page has been removed after the back button. LogError is reset to false on each
 * entry.
 */
using I2.Loc;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.GameStates {

	public class ErrorState : GameState {

		public GameState SuccessState;
		public InRealmState InRealmState;
		public MainMenuState MainMenuState;
		public ErrorMenuController ControllerPrefab;

		private string m_TitleText;
		private string m_MessageText;
		private bool m_setText;
		private ErrorMenuController m_controller;

		/// <summary>
		/// Set on entry and cleared only in _onPageRemoved, i.e. after the back button's pop has
		/// finished.
		/// </summary>
		public static bool Active {
			get; set;
		}
		
		public static bool LogError {
			get;
			set;
		}

		protected override void _onEnterState() {
			m_controller = Instantiate(ControllerPrefab);
			m_controller.AddEventHandler( ErrorMenuController.Event.BackButtonPressed, _onBackButtonPressed );
			// Any fly-in under way in InRealmState is stopped before the error page is shown.
			InRealmState.StopFlyIn();
			Active = true;
			LogError = false;
			// The scroll is opened first so the pushed page has an open scroll to appear on.
			if (! MainUI.Instance.PaperScroll.IsOpened()) {
				MainUI.Instance.PaperScroll.Open();
			}
			MainUI.Instance.PaperScroll.PushPage(m_controller);
		}

		protected override void _onUpdateState(float delta) {
			// The text waits for IsReady, so a title set before or right after entry is still
			// applied. Each SetTitle or SetMessage call causes one reapply.
			if (m_setText && m_controller.IsReady ) {
				m_controller.SetTitle( m_TitleText );
				m_controller.SetMessage(m_MessageText);
				m_setText = false;
			}
		}

		private void _onBackButtonPressed( Controller source ) {
			if (!gameObject.activeInHierarchy) {
				return;
			}
			InRealmState.SwitchState( MainMenuState );
			// Active is cleared from the pop's completion callback, not here, so it stays true
			// while the page animates out.
			MainUI.Instance.PaperScroll.PopPage(true, _onPageRemoved);
		}

		private void _onPageRemoved() {
			Active = false;
		}

		public void SetTitle( string title ) {
			m_TitleText = title;
			m_setText = true;
		}

		public void SetMessage( string message ) {
			m_MessageText = message;
			m_setText = true;
		}
	}
}
