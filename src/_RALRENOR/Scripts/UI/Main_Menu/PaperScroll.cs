/*
 * Runs an animated 3D paper scroll that holds a stack of UI pages inside a horizontal snap
 * scroller. Open and Close first go through ScrollManager; when AddScroll or RemoveScroll returns
 * false, OpenProper or CloseProper runs directly and sets the Animator's Opened bool.
 * PaperScrollAnimBehaviour then reports animation progress through OnAnimEvent, which re-enables
 * input, deactivates the object and runs the stored callbacks. Page pushes and pops add and remove
 * HorizontalScrollSnap children, fire scroll triggers and tween a UV offset, and removals wait for
 * the snap's selection-change-end event. Pushes made while the scroll is hidden, or while pops are
 * pending, are queued and replayed later by Show or Update.
 */
using CurvedUI;
using AK.Wwise;
using JetBrains.Annotations;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Debug = UnityEngine.Debug;

namespace RALRENOR.UI
{
	public class PaperScroll : MonoBehaviour
	{
		public bool Permanent = false;
		public bool TopBloke = false;
		public Animator PaperScrollAnimator;
		public CurvedUISettings CurvedUISettings;
		public UIRenderTargetCamera RenderTargetCameraPrefab;
		public GameObject RewardLocator;
		public CanvasGroup CanvasGroup;

		public HorizontalScrollSnap ScrollSnap;

		public bool LoggingEnabled = false;
		/// <summary>
		/// Alpha change per second of unscaled time, added in Update: at 2.0 a fade from 0 to 1
		/// takes 0.5 s, and at -1.0 a fade from 1 to 0 takes 1 s.
		/// </summary>
		public float FadeInVelocity = 2.0f;
		public float FadeOutVelocity = -1.0f;

		/// <summary>
		/// Animator parameter IDs are hashed once per type. Opened is a bool set by _animate, and
		/// ScrollLeft and ScrollRight are triggers fired by PopPage and PushPage.
		/// </summary>
		private static int s_AnimParamOpened = AnimParam.Hash("Opened");
		private static int s_AnimParamScrollLeft = AnimParam.Hash("ScrollLeft");
		private static int s_AnimParamScrollRight = AnimParam.Hash("ScrollRight");

		/// <summary>
		/// Filled on the first FadeAlpha write and never refreshed, so renderers added under this
		/// object later are not faded.
		/// </summary>
		private Renderer[] m_renderers = null;

		/// <summary>
		/// These two flags are read by _onPageFinishedChanging to decide which snap child to remove
		/// once the page transition ends.
		/// </summary>
		private bool m_removePageOnFinish = false;
		private bool m_removePreviousPageOnFinish = false;
		/// <summary>
		/// Counts animated pops still waiting for the snap to settle. While it is non-zero,
		/// PushPage queues pages instead of pushing them.
		/// </summary>
		private int m_numPendingPops = 0;

		private bool m_isOpened = false;
		private bool m_isOpening = false;
		/// <summary>
		/// Set by the ScrollStartedOpening anim event and cleared on close. When it is false,
		/// _closePaperScroll treats the close as immediate because no ScrollClosed event will
		/// follow.
		/// </summary>
		private bool m_hasStartedOpeningOnce = false;
		/// <summary>
		/// When true, Update keeps fading in and the ScrollClosed event leaves the object active
		/// even though the scroll is closed.
		/// </summary>
		private bool m_showWhileClosed = false;

		/// <summary>
		/// Invoked once, from the ScrollClosed anim event, from ForceScrollClosed or from the
		/// immediate path in _closePaperScroll, and then cleared.
		/// </summary>
		private Action m_closedCallback = null;

		private float m_fadeAlpha = 0;

		private bool m_isGamePaused = false;

		/// <summary>
		/// Reads false whenever the component is inactive or disabled, even if the stored flag is
		/// still true.
		/// </summary>
		public bool Animating { get { return isActiveAndEnabled && m_animating; } set { m_animating = value; } }
		public enum RequestedStateE { Closed, Open }
		
		public bool WaitingOnCallback { get { return m_closedCallback != null || m_closeVisuallyCallback != null; } }

		public UIRenderTargetCamera GetUIRenderTargetCamera()
		{
			return m_renderTargetCamera;
		}
		
		private readonly Stack<Controller> m_pageStack = new Stack<Controller>();
		private readonly List<Controller> m_pendingPushes = new List<Controller>();

		// Page stack operation state
		public bool ChangingPages { get; set; }
		/// <summary>
		/// Records the last Open or Close call. It can differ from m_isOpened while ScrollManager
		/// defers the actual open or close.
		/// </summary>
		public RequestedStateE RequestedState { get; private set; }

		[Sirenix.OdinInspector.Button]
		public void TestClose()
		{
			Close(() => Debug.Log("Hidden"));
		}

		[Sirenix.OdinInspector.Button]
		public void TestOpen()
		{
			Open();
		}

		#region Animation

		private bool m_animating = false;

		public float FadeAlpha
		{
			get
			{
				return m_fadeAlpha;
			}
			set
			{
				// Clamped so that Update's unbounded additions stay in range: 0.99 plus 2.0 × 0.02
				// stores 1.
				m_fadeAlpha = Mathf.Clamp01(value);

				if (m_renderers == null)
				{
					m_renderers = GetComponentsInChildren<Renderer>();
				}

				for (int i = 0, l = m_renderers.Length; i < l; ++i)
				{
					// Renderer.material gives each renderer its own material instance, so every
					// renderer gets the _Alpha value separately.
					m_renderers[i].material.SetFloat("_Alpha", m_fadeAlpha);
				}
			}
		}


		//-------------- UV SCROLL stuff
		public float UVSpeed = 1.0f;
		public float UVDistance = 1.0f;
		private float m_UVEnd = 1.0f;
		bool m_scrollUVs;
		float m_UVTimer;
		float m_UVStart;
		float m_currUV;
		/// <summary>
		/// Advances the UV tween from m_UVStart to m_UVEnd at UVSpeed per unscaled second. Lerp
		/// clamps its factor, so with UVSpeed 1 the offset reaches the end after 1 s. At that point
		/// delta equals m_UVEnd and is stored as m_currUV, so the next scroll starts from there.
		/// </summary>
		void _scrollUVs()
		{
			if (m_scrollUVs)
			{
				m_UVTimer += Time.unscaledDeltaTime * UVSpeed;

				var delta = Mathf.Lerp(m_UVStart, m_UVEnd, m_UVTimer);
				if (m_UVTimer >= 1)
				{
					m_UVTimer = 0f;
					m_scrollUVs = false;
					m_currUV = delta;
				}
				if (m_mainRenderer == null)
				{
					m_mainRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
				}
				m_mainRenderer.material.SetFloat("_ScrollUVs", delta);
			}
		}

		/// <summary>
		/// A request made while a tween runs is dropped rather than queued. From m_currUV 0 with
		/// UVDistance 1, the tween runs toward -1.
		/// </summary>
		void _scrollLeft()
		{
			if (m_scrollUVs)
			{
				return;
			}

			m_UVStart = m_currUV;
			m_UVEnd = m_currUV - UVDistance;
			m_scrollUVs = true;
		}

		void _scrollRight()
		{
			if (m_scrollUVs)
			{
				return;
			}

			m_UVStart = m_currUV;
			m_UVEnd = m_currUV + UVDistance;
			m_scrollUVs = true;
		}

		/// <summary>
		/// The object starts inactive and fully transparent, so Update does not run until Show or
		/// Open activates it. The render-target camera is built from the first Canvas and Renderer
		/// found among the children.
		/// </summary>
		public virtual void Awake()
		{
			Animating = false;
			gameObject.SetActive(false);

			// create render target camera
			if (RenderTargetCameraPrefab != null)
			{
				var rtCamera = Instantiate(RenderTargetCameraPrefab, transform);
				rtCamera.Init(GetComponentInChildren<Canvas>(), GetComponentInChildren<Renderer>());
				m_renderTargetCamera = rtCamera;
			}

			FadeAlpha = 0f;
		}

		public void OnEnable()
		{
		}

		public void OnDisable()
		{
		}

		private UIRenderTargetCamera m_renderTargetCamera = null;

		/// <summary>
		/// Casts a ray from the main camera toward the point against layer 5 (Unity's UI layer),
		/// reaching 10% past the point, and snaps to the hit if there is one. zOffset scales the
		/// original point-to-camera vector, so zOffset 0.1 with the camera 2 units away moves the
		/// result 0.2 units toward the camera.
		/// </summary>
		public Vector3 GetWorldPos(Vector3 ui3DPos, float zOffset = 0f)
		{
			var worldPos = ui3DPos;
			var camPos = Camera.main.transform.position;
			var diff = camPos - worldPos;

			RaycastHit rin;
			var uiLayerMask = 1 << 5;
			if (Physics.Raycast(camPos, diff, out rin, diff.magnitude * 1.1f, uiLayerMask))
			{
				worldPos = rin.point;
			}
			
			worldPos += zOffset * diff;
			return worldPos;
		}

		public virtual void Update()
		{
			// Queued pushes are flushed only once the scroll is visible and no animated pop is
			// waiting.
			if (IsVisible() && m_pendingPushes.Count > 0 && m_numPendingPops == 0)
			{
				_doPendingPushes();
			}

			// The fade direction depends only on the open flag or show-while-closed. The clamp in
			// FadeAlpha stops the value at 0 or 1.
			var velocity = m_isOpened || m_showWhileClosed
				? FadeInVelocity
				: FadeOutVelocity;
			FadeAlpha += velocity * Time.unscaledDeltaTime;
			
			_scrollUVs();
		}

		public void OnDestroy()
		{
			if (SingletonBehaviour<ScrollManager>.Instance)
			{
				// Unregisters the scroll with removeIfNotTop set and no callback, so it is dropped
				// wherever it sits in the manager.
				SingletonBehaviour<ScrollManager>.Instance.RemoveScroll(this, null, true);
			}
		}

		#region Open/Close

		/// <summary>
		/// Sets the requested state, activates the object if it is hidden and pauses the game when
		/// TogglePausing is set. The pause happens before the already-opened return, so a repeated
		/// Open pauses again. CurvedUI is switched off here and switched back on in _animate. If
		/// AddScroll returns true, OpenProper is not called from this method.
		/// </summary>
		public void Open(string newName = null)
		{
			RequestedState = RequestedStateE.Open;

			if (!StringExtensions.IsNullOrEmpty(newName))
			{
				gameObject.name = newName;
			}

			if (!IsVisible())
			{
				Show(m_showWhileClosed);
			}

			m_isOpening = true;

			if (TogglePausing)
			{
				if (RALRENOR.Net.GameManager.Instance != null)
				{
					RALRENOR.Net.GameManager.Instance.Pause(false, false);
				}
			}

			if (m_isOpened)
			{
				return;
			}

			if (!m_showWhileClosed)
			{
				FadeAlpha = 0;
			}

			CurvedUISettings.gameObject.SetActive(false);
			RALRENORLog.Critical("#OCULUS# " + System.Reflection.MethodBase.GetCurrentMethod().Name + " CurvedUI set active = false");

			if (!SingletonBehaviour<ScrollManager>.Instance.AddScroll(this))
			{
				OpenProper();
			}
		}

		/// <summary>
		/// Subscribes to page-change events but leaves the scroll marked closed, so Update keeps it
		/// faded out unless show-while-closed is set.
		/// </summary>
		public void OpenButHide()
		{
			FadeAlpha = 0;
			ScrollSnap.OnSelectionChangeEndEvent.AddListener(_onPageFinishedChanging);
			m_isOpened = false;
			m_isOpening = false;
		}
		
		public void OpenProper()
		{
			if (!m_showWhileClosed)
			{
				FadeAlpha = 0;
			}

			if (gameObject && !gameObject.activeSelf)
			{
				Debug.LogError("scroll was not active during OpenProper");
				gameObject.SetActive(true);
			}
			// ChangingPages is cleared only when the snap is settled or not lerping, so a page
			// move still in flight keeps the flag set.
			if (ScrollSnap._settled || !ScrollSnap._lerp)
			{
				ChangingPages = false;
			}

			// Paired with the RemoveListener in CloseProper. Page removals depend on this
			// subscription.
			ScrollSnap.OnSelectionChangeEndEvent.AddListener(_onPageFinishedChanging);

			m_isOpened = true;
			m_isOpening = true;

			_animate(m_isOpened);
		}

		/// <summary>
		/// Plays the open animation without ScrollManager, pausing or the page listener. The
		/// callback runs on the ScrollOpened anim event.
		/// </summary>
		public void OpenScrollVisuallyOnly(Action openVisuallyCallback = null)
		{
			FadeAlpha = 0;
			m_openVisuallyCallback = openVisuallyCallback;

			if (gameObject)
			{
				gameObject.SetActive(true);
			}

			m_isOpened = true;
			m_isOpening = true;

			_animate(true);
		}

		/// <summary>
		/// Blocks input right away (ScrollOpened turns it back on), notifies the top page, stops
		/// show-while-closed and resumes the game when TogglePausing is set.
		/// </summary>
		public void Close(Action callbackOnHideComplete = null, bool removeIfNotTop = false)
		{
			RequestedState = RequestedStateE.Closed;

			RALRENORLog.Critical("Disabling interactions with canvas group");
			CanvasGroup.interactable = false;
			var page = PeekPage();
			if (page != null)
				page.OnScrollClosed();

			m_showWhileClosed = false;

			if (TogglePausing)
			{
				if (RALRENOR.Net.GameManager.Instance != null)
				{
					RALRENOR.Net.GameManager.Instance.Resume(false, false);
				}
			}

			//so we don't get stuck waiting for events that might not get sent because we weren't opened, this is a hack
			if (!m_isOpened)
			{
				// With removeIfNotTop, a closed scroll that is still in the manager's stack is
				// handed to RemoveScrollFromStack together with the callback, and nothing else
				// runs here.
				if (removeIfNotTop && SingletonBehaviour<ScrollManager>.Instance.IsInStack(this))
				{
					SingletonBehaviour<ScrollManager>.Instance.RemoveScrollFromStack(this, callbackOnHideComplete);
					return;
				}
				if (m_closeVisuallyCallback != null)
				{
					m_closeVisuallyCallback();
					m_closeVisuallyCallback = null;
				}
				
				if (callbackOnHideComplete != null)
				{
					callbackOnHideComplete();
				}
				// Nulled after running so that RemoveScroll and CloseProper below receive null and
				// cannot invoke the callback a second time.
				callbackOnHideComplete = null;
				m_closedCallback = null;
			}

			if (!SingletonBehaviour<ScrollManager>.Instance.RemoveScroll(this, callbackOnHideComplete, removeIfNotTop))
			{
				CloseProper(callbackOnHideComplete);
			}
		}

		/// <summary>
		/// Starts the fade from full alpha and stores the callback for the ScrollClosed anim event.
		/// It also unsubscribes from page-change events.
		/// </summary>
		public void CloseProper(Action callbackOnHideComplete = null)
		{
			FadeAlpha = 1f;
			m_closedCallback = callbackOnHideComplete;
			ScrollSnap.OnSelectionChangeEndEvent.RemoveListener(_onPageFinishedChanging);
			_closePaperScroll();
		}

		void _closePaperScroll()
		{
			m_isOpened = false;
			m_isOpening = false;

			_animate(m_isOpened);

			// If the open animation never reported ScrollStartedOpening, no ScrollClosed event is
			// expected, so the scroll is deactivated and its callback is run here.
			if (!m_hasStartedOpeningOnce)
			{
				Animating = false;
				gameObject.SetActive(false);
				RunRegisteredCallback();
			}
		}

		/// <summary>
		/// Skips the animation, ScrollManager and unpausing. It deactivates at once and runs the
		/// callback straight away.
		/// </summary>
		public void ForceScrollClosed(Action callbackOnHideComplete = null)
		{
			m_isOpening = false;
			m_isOpened = false;
			m_closedCallback = callbackOnHideComplete;
			RALRENORLog.Critical("Disabling interactions with canvas group");
			CanvasGroup.interactable = false;
			if (gameObject)
			{
				gameObject.SetActive(false);
				m_hasStartedOpeningOnce = false;
			}
			RunRegisteredCallback();
		}
		
		public void RunRegisteredCallback()
		{
			if (m_closedCallback != null)
			{
				m_closedCallback.Invoke();
				m_closedCallback = null;
			}
		}

		Action m_closeVisuallyCallback;

		/// <summary>
		/// Plays only the close animation. m_isOpened is left unchanged, so Update's fade direction
		/// stays the same; for an open scroll it stays at alpha 1.
		/// </summary>
		public void CloseScrollVisuallyOnly(Action closeVisuallyCallback = null)
		{
			FadeAlpha = 1f;
			m_closeVisuallyCallback = closeVisuallyCallback;
			_animate(false);
		}

		/// <summary>
		/// Re-enables the CurvedUI settings object that Open disabled before driving the animator.
		/// Animating stays true until OnAnimEvent reports ScrollOpened or ScrollClosed.
		/// </summary>
		void _animate(bool trigger)
		{
			CurvedUISettings.gameObject.SetActive(true);
			RALRENORLog.Critical("#OCULUS# " + System.Reflection.MethodBase.GetCurrentMethod().Name + " CurvedUI set active = true");
			Animating = true;
			PaperScrollAnimator.SetBool(s_AnimParamOpened, trigger);
		}

		public bool IsOpened()
		{
			return m_isOpened;
		}

		public bool IsClosed()
		{
			return !IsOpened();
		}

		public bool IsOpening()
		{
			return m_isOpening;
		}

		public void ShowWhileClosed()
		{
			m_showWhileClosed = true;
		}

		public void Show(bool showWhileClosed = false)
		{
			// The object is activated before flushing the queue so that PushPage's IsVisible check
			// can pass.
			gameObject.SetActive(true);
			_doPendingPushes();
			m_showWhileClosed = showWhileClosed;
		}

		/// <summary>
		/// Count is re-read on each pass, so any page PushPage queues again extends the loop, and
		/// the guard stops the loop above 100. The final Clear drops every entry in the queue.
		/// </summary>
		void _doPendingPushes()
		{
			if (m_numPendingPops != 0)
			{
				return;
			}

			for (int i = 0; i < m_pendingPushes.Count; ++i)
			{
				PushPage(m_pendingPushes[i]);

				// sanity check. seems we might be getting some infinite pushes
				if (m_pendingPushes.Count > 100)
				{
					Debug.LogError("too many pending pages:" + m_pendingPushes.Count);
					break;
				}
			}
			m_pendingPushes.Clear();
		}

		public bool IsVisible()
		{
			// Also false when a parent is inactive, even if this object itself is active.
			return gameObject.activeInHierarchy;
		}

		const float PAUSED_DELTA = 0.1f;

		#endregion

		#region Page stuff

		/// <summary>
		/// Removes each page above the bottom one, along with the snap child at the same index. i
		/// counts down from Count-1 to 1, so with 3 pages it removes children 2 and then 1. It
		/// plays no animation and leaves pending-pop state untouched.
		/// </summary>
		public void PopAllButOnePage(bool showPreviousScreen = true, Action onPageRemoved = null)
		{
			if (m_pageStack.Count > 1)
			{
				for (var i = m_pageStack.Count - 1; i >= 1; --i)
				{
					m_pageStack.Pop();

					GameObject go;
					ScrollSnap.RemoveChild(i, out go);

					if (go != null)
					{
						go.gameObject.SetActive(false);
						var c = go.GetComponent<Controller>();
						if (c && c.AutoDestroy)
						{
							Destroy(c.gameObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// The stack entry is popped right away, but the snap child is removed later in
		/// _onPageFinishedChanging. Popping an empty stack throws InvalidOperationException.
		/// </summary>
		public void PopPage(bool showPreviousScreen = true, Action onPageRemoved = null)
		{
			m_onPageRemoved = onPageRemoved;
			ChangingPages = true;

			m_pageStack.Pop();

			if (showPreviousScreen)
			{
				// With showPreviousScreen, the new top gets OnPop, the snap scrolls back and the
				// pop is counted as pending. Without it, the next snap settle removes the
				// second-to-last child instead.
				if (m_pageStack.Count > 0)
				{
					m_pageStack.Peek().OnPop();
				}

				ScrollSnap.PreviousScreen();
				m_removePageOnFinish = true;
				m_numPendingPops++;

				// do animation
				PaperScrollAnimator.SetTrigger(s_AnimParamScrollLeft);
				_scrollLeft();
			}
			else
			{
				m_removePreviousPageOnFinish = true;
			}
		}

		/// <summary>
		/// Stack.Peek throws on an empty stack, so this method returns null there instead.
		/// </summary>
		public Controller PeekPage()
		{
			try
			{
				return m_pageStack.Peek();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public Controller[] GetStackAsArray()
		{
			try
			{
				// Stack.ToArray returns the top page first.
				return m_pageStack.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
		}
		
		/// <summary>
		/// Pushes new page onto stack
		/// </summary>
		public void PushPage(Controller page)
		{
			// Navigation and MyScroll are set before the duplicate and queue checks, so they also
			// apply to pages that return early.
			_turnOffNavigation(page);

			page.MyScroll = this;

			if (m_pageStack.Contains(page))
			{
				return;
			}

			// A page pushed while the scroll is hidden is queued and replayed by Show or Update.
			if (!IsVisible())
			{
				m_pendingPushes.Add(page);
				return;
			}

			// patch to let us push after an animation. not a super robust solution because it delays the push to the next update loop. don't use this if you're relying on immediate
			//	information from the push (or the next control action right after)
			if (m_numPendingPops != 0)
			{
				m_pendingPushes.Add(page);
				return;
			}


			if (m_pageStack.Count > 0)
			{
				m_pageStack.Peek().OnPush();
			}

			m_pageStack.Push(page);
			// The page is added as the last snap child before NextScreen moves to it.
			ScrollSnap.AddChild(page.gameObject);
			page.gameObject.SetActive(true);

			ScrollSnap.NextScreen();

			// The first page appears without the scroll animation and without setting
			// ChangingPages.
			if (m_pageStack.Count > 1)
			{
				ChangingPages = true;

				// do animation
				PaperScrollAnimator.SetTrigger(s_AnimParamScrollRight);
				_scrollRight();
			}
			// Applies the curved-UI effect to the newly added page's children.
			CurvedUISettings.AddEffectToChildren();

			//if localization is off color unlocalized if true
			if (GameplayDataManager.Instance.Data.LocalizationSettings.ColorUnlocalized)
			{
				RALRENOR.Util.LocalizationHelper.ColorUnlocalized();
			}
			
		}

		/// <summary>
		/// Sets every Selectable to Navigation.Mode.None, which stops automatic keyboard or
		/// controller navigation between them. GetComponentsInChildren skips inactive children by
		/// default, so selectables under those keep their navigation.
		/// </summary>
		static void _turnOffNavigation(Component page)
		{
			Selectable[] gosComp = page.GetComponentsInChildren<Selectable>();
			foreach (Selectable element in gosComp)
			{
				Navigation nav = new Navigation();
				nav.mode = Navigation.Mode.None;
				element.navigation = nav;
			}
		}


		#endregion
		
		#region Animation

		/// <summary>
		/// ScrollOpened restores the input that Close blocked. ScrollClosed deactivates the object
		/// unless show-while-closed is set, then runs the visual-only callback before the close
		/// callback and clears both. ScrollStartedOpening is the only case that sets the flag
		/// _closePaperScroll checks.
		/// </summary>
		public void OnAnimEvent(PaperScrollAnimBehaviour.AnimEvent evt)
		{
			switch (evt)
			{
				case PaperScrollAnimBehaviour.AnimEvent.ScrollOpened:
					Animating = false;
					RALRENORLog.Critical("Enabling interactions with canvas group");
					CanvasGroup.interactable = true;

					if (m_openVisuallyCallback != null)
					{
						m_openVisuallyCallback();
					}
					m_openVisuallyCallback = null;
					break;

				case PaperScrollAnimBehaviour.AnimEvent.ScrollClosed:
					Animating = false;
					if (gameObject && !m_showWhileClosed)
					{
						gameObject.SetActive(false);
						m_hasStartedOpeningOnce = false;
					}

					if (m_closeVisuallyCallback != null)
					{
						m_closeVisuallyCallback();
					}

					if (m_closedCallback != null)
					{
						m_closedCallback();
					}
					m_closeVisuallyCallback = null;
					m_closedCallback = null;
					break;

				case PaperScrollAnimBehaviour.AnimEvent.ScrollStartedOpening:
					m_hasStartedOpeningOnce = true;
					break;

				default:
					Debug.LogError("unknown AnimEvent:" + evt);
					break;
			}
		}

		Action m_openVisuallyCallback = null;

		#endregion

		#region HSS

		/// <summary>
		/// Called when the snap finishes a page change. An animated pop takes precedence; if both
		/// flags are set, the previous-page removal waits for a later event because its flag stays
		/// set.
		/// </summary>
		void _onPageFinishedChanging(int pageNum)
		{
			ChangingPages = false;

			if (m_removePageOnFinish)
			{
				_removePageImmediately();
			}
			else
			{
				if (m_removePreviousPageOnFinish)
				{
					_removePreviousPageWhenFinishedChanging();
				}
			}
		}

		/// <summary>
		/// Removes the last snap child once for each pending pop, so two quick pops remove the last
		/// child twice.
		/// </summary>
		void _removePageImmediately()
		{
			for (int i = 0; i < m_numPendingPops; ++i)
			{
				GameObject go;
				ScrollSnap.RemoveChild(ScrollSnap.GetScreenCount() - 1, out go);
				go.SetActive(false);
				var c = go.GetComponent<Controller>();
				if (c && c.AutoDestroy)
				{
					Destroy(c.gameObject);
				}
			}
			m_removePageOnFinish = false;

			if (m_onPageRemoved != null)
			{
				m_onPageRemoved();
			}
			m_onPageRemoved = null;


			ChangingPages = false;
			m_numPendingPops = 0;
		}

		/// <summary>
		/// Removes the second-to-last child. Example: after PopPage(false) on A, B and then
		/// PushPage(C), the children are A, B, C, so B is removed.
		/// </summary>
		void _removePreviousPageWhenFinishedChanging()
		{
			GameObject go;
			ScrollSnap.RemoveChild(ScrollSnap.GetScreenCount() - 2, out go);
			go.SetActive(false);
			var c = go.GetComponent<Controller>();
			if (c && c.AutoDestroy)
			{
				Destroy(c.gameObject);
			}
			m_removePreviousPageOnFinish = false;

			if (m_onPageRemoved != null)
			{
				m_onPageRemoved();
			}
			m_onPageRemoved = null;

			ChangingPages = false;
			m_numPendingPops = 0;
		}

		private System.Action m_onPageRemoved;
		private SkinnedMeshRenderer m_mainRenderer;


		/// <summary>
		/// Empties the stack and the snap, destroys children marked AutoDestroy and resets all
		/// page-change state, including queued pushes.
		/// </summary>
		public void ClearPages()
		{
			m_pageStack.Clear();

			GameObject[] gos;
			ScrollSnap.RemoveAllChildren(out gos);

			if (gos != null)
			{
				ScrollSnap.UpdateLayout();
				for (var i = 0; i < gos.Length; ++i)
				{
					gos[i].gameObject.SetActive(false);
					var c = gos[i].GetComponent<Controller>();
					if (c && c.AutoDestroy)
					{
						Destroy(c.gameObject);
					}

				}
			}

			ChangingPages = false;
			m_removePageOnFinish = false;
			m_removePreviousPageOnFinish = false;
			m_numPendingPops = 0;
			m_pendingPushes.Clear();
		}

		public int NumPages()
		{
			return m_pageStack.Count;
		}

		#endregion
		#endregion

		#region Camera Lock
		public void LockCameraIfNonVR(float dist, bool immediate = false)
		{
			// Camera locking applies only outside VR mode.
			if (!BootstrapMainUI.Instance.isVRMode)
			{
				Player.LocalPlayer.LockCameraTo(transform, dist, immediate);
			}
		}

		public void UnlockCameraIfNonVR(bool checkOwner = false)
		{
			if (!BootstrapMainUI.Instance.isVRMode)
			{
				// checkOwner passes this transform to UnlockCamera, and otherwise null is passed.
				Player.LocalPlayer.UnlockCamera(checkOwner ? transform:null);
			}
		}
		#endregion

		#region Log
		/// <summary>
		/// The Conditional attribute removes calls to this method unless RALRENOR_ENABLE_LOGGING is
		/// defined.
		/// </summary>
		[Conditional("RALRENOR_ENABLE_LOGGING"), StringFormatMethod("format")]
		public void _log(string format, params object[] args)
		{
			if (LoggingEnabled)
			{
				string frag = (" open:" + (m_isOpened ? 1 : 0)) + 
				              (" opening:" + (m_isOpening ? 1 : 0)) + 
				              (" active:" + (gameObject.activeSelf ? 1 : 0)) + 
				              (" cp:" + (ChangingPages ? 1 : 0));
			}
		}

		#endregion
		
		/// <summary>
		/// When true, Open pauses the GameManager and Close resumes it.
		/// </summary>
		public bool TogglePausing = false;
	}
}
