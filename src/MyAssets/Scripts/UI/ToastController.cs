using System.Collections.Generic;
using TMPro;
using RALRENOR.Achievement;
using UnityEngine;

namespace RALRENOR.UI
{
	/// <summary>
	/// Queues and presents short status messages, with an optional voice-over.
	/// </summary>
	public class ToastController : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Container for presentation UI; can be [none] to get voice-over only.")]
		GameObject m_uiContainer;

		[Tooltip("Text field for message, e.g. achievement title. Ignored if UI Container is none.")]
		[SerializeField]
		TextMeshProUGUI m_titleText;
		[Tooltip("Text field for message title, e.g. 'Achievement Unlocked', or 'Message from Morgan'. Ignored if UI Container is none.")]
		[SerializeField]
		TextMeshProUGUI m_notificationKindText;

		const string k_locAchievementUnlocked = "ACH_Unlocked";
		const string k_audioEventAchievementUnlocked = "Play_VO_Achievement_Unlocked";
		const float k_animationSeconds = 4.0f; //< matches the voice-over length.
		const float k_fadeInSeconds = 0.5f;
		const float k_refreshSeconds = 0.1f;
		const float k_sustainSeconds = 3.0f;
		const float k_fadeOutSeconds = 0.5f;

		/// <summary>
		/// Idle toasts start in Animating, which lasts 4 s and then goes straight to Inactive.
		/// FadeIn and Refresh each lead to a 3 s Sustain. From there the next queued toast follows
		/// through Refresh, or FadeOut takes 0.5 s when the queue is empty.
		/// </summary>
		enum EToastState
		{
			Inactive,
			Animating,
			FadeIn,
			Refresh,
			Sustain,
			FadeOut,
		}

		EToastState m_toastState; //< currently presenting a toast, or inactive?
		Queue<ToastParameters> m_queue;
		/// <summary>
		/// Seconds left in the current state, counted down by Time.deltaTime.
		/// </summary>
		float m_timer;

		class ToastParameters
		{
			public string KindLocTerm;
			public string TitleText;
			public bool IsTitleLocTerm;
			public string VoiceOverEvent;
		}

		/// <summary>
		/// Queue an 'achievement unlocked' toast with the achievement's localized name and a voice-over.
		/// </summary>
		public void QueueToastAchievement( EAchievementId id )
		{
			var info = AchievementPresentationInfo.GetFor( id );
			var p = new ToastParameters() {
				KindLocTerm = k_locAchievementUnlocked,
				TitleText = info.NameLocId,
				IsTitleLocTerm = true,
				VoiceOverEvent = k_audioEventAchievementUnlocked,
            };
			m_queue.Enqueue( p );
		}

		/// <summary>
		/// Queue a custom toast with a localized kind and a custom text or loc term, without voice-over.
		/// </summary>
		public void QueueArbitraryMessage( string kindLocTerm, string message, bool isMessageLocTerm )
		{
			m_queue.Enqueue( new ToastParameters() {
				KindLocTerm = kindLocTerm,
				IsTitleLocTerm = isMessageLocTerm,
				TitleText = message,
				VoiceOverEvent = null
            } );
		}

		/// <summary>
		/// The queue is created here, so the queue methods need OnEnable to have run. Re-enabling
		/// drops any toasts still pending.
		/// </summary>
		public void OnEnable()
		{
			m_queue = new Queue<ToastParameters>();
			m_toastState = EToastState.Inactive;
		}

		public void Update()
		{
			if( _isToasting() ) {
				_step();
			} else if( m_queue.Count > 0 ) {
				// A toast started from idle always uses Animating, which does not chain into the
				// queue.
				_initToast( EToastState.Animating );
			}
		}

		bool _isToasting()
        {
			return m_toastState != EToastState.Inactive;
        }

		void _initToast( EToastState targetState )
		{
			var p = m_queue.Dequeue();

			if( p.VoiceOverEvent != null ) {
				// Falls back to this object when there is neither a narrator source nor a main
				// camera.
				GameObject audioEmitter = gameObject;

				// Use Narrator GameObject if in a level
				if( Narrator.Instance != null
				 && Narrator.Instance.AudioSource != null ) {
					audioEmitter = Narrator.Instance.AudioSource.gameObject;
				}
				// Alternatively use the camera
				else if( Camera.main != null ) {
					audioEmitter = Camera.main.gameObject;
				}

				AkSoundEngine.PostEvent( k_audioEventAchievementUnlocked, audioEmitter );
			}

			if( m_uiContainer != null ) {
				// shown first: as its texts wake, their Localize would re-apply an earlier toast's term over this one's
				m_uiContainer.SetActive( true );

				if( m_notificationKindText != null ) {
					// A null kind is sent as an empty term.
					var kindText = p.KindLocTerm ?? string.Empty;
					m_notificationKindText.SetLocTerm( kindText );
				}
				if( p.IsTitleLocTerm ) {
					m_titleText.SetLocTerm( p.TitleText );
				} else {
					m_titleText.SetText( p.TitleText );
				}
			}

			m_toastState = targetState;
			switch( targetState ) {
				case EToastState.Animating:
					// our animation is literally just the voice-over, with very modest UI changes
					m_timer = k_animationSeconds;
					break;
				case EToastState.FadeIn:
					m_timer = k_fadeInSeconds;
					break;
				case EToastState.Refresh:
					m_timer = k_refreshSeconds;
					break;
				default:
					m_timer = 0.0f;
					// A timer of 0 makes the next _step leave this state at once.
					RALRENORLog.Error( "#ToastController# State {0} is not a good target state for init.", targetState );
					break;
			}
		}

		void _step()
		{
			m_timer -= Time.deltaTime;
			// Overshoot is not carried forward, because each transition assigns a fresh duration.
			if( m_timer > 0.0f ) {
				return;
			}
			switch( m_toastState ) {
				case EToastState.FadeIn:
				case EToastState.Refresh:
					m_toastState = EToastState.Sustain;
					m_timer = k_sustainSeconds;
					break;
				case EToastState.Sustain:
					// Toasts still queued skip the fade-out: the next one replaces the text in
					// place.
					if( m_queue.Count == 0 ) {
						m_toastState = EToastState.FadeOut;
						m_timer = k_fadeOutSeconds;
                    } else {
						_initToast( EToastState.Refresh );
					}
					break;
				case EToastState.Animating:
				case EToastState.FadeOut:
					// Animating has no fade-out; the UI is hidden right away.
					m_toastState = EToastState.Inactive;
					if( m_uiContainer != null ) {
						m_uiContainer.SetActive( false );
					}
					break;
			}
		}
	}
}
