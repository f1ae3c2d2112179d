/*
 * Base for UI screens: subclasses map their own event enums to int ids, and
 * _triggerHandlerIfPresent calls the single handler stored for an id unless the scroll is changing
 * pages. Show and Hide activate or deactivate the object, register or unregister it with
 * ControllerManager, and fire an Animator trigger named after the transition. Their callbacks wait
 * until _onTransitionFinished reports that transition done, or run at once if the name is not in
 * Transitions. While a transition plays, queued ones wait in a FIFO queue and start one at a time
 * as each finishes.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    public class Controller : SerializedMonoBehaviour
    {
        public enum TransitionMode
        {
            Queued,
            Immediate
        }

        public string Name { get; private set; }

        public delegate void TransitionEventHandler(Controller transitioningController, string transitionName);

        /// <summary>
        /// Holds the pending callbacks for one named transition; the list is swapped out each time
        /// the transition fires, so each callback runs once.
        /// </summary>
        private class TransitionData
        {
            public List<TransitionEventHandler> Handlers { get; set; }
            public int TransitionNameHash { get; private set; }

            //transition name is nice for debugging
            public string Name { get; private set; }
            public TransitionData(string name)
            {
                TransitionNameHash = GlobalProviders.GetHashProvider().GetAnimHash(name);
                Handlers = new List<TransitionEventHandler>();
                Name = name;
            }
        }
        
        public PaperScroll MyScroll { get; set; }

        //if true the manager will close this controller when close all controllers is called
        public bool ShouldDisable = true;

        public bool AutoDestroy = false;
        /// <summary>
        /// Transition names from the inspector; Awake lowercases them, and they are also fired as
        /// Animator triggers in that lowercase form, so the Animator's trigger parameters have to
        /// match it.
        /// </summary>
        public string[] Transitions;
        
        /// <summary>
        /// One handler per event id; _addEventHandler replaces rather than adds.
        /// </summary>
        private Dictionary<int, Action<Controller>> m_eventHandlers = new Dictionary<int, Action<Controller>>();
        private Dictionary<string, TransitionData> m_transitions = new Dictionary<string, TransitionData>();
        private Animator m_animator;
        /// <summary>
        /// The transition whose finish is awaited; while it is null, StartTransition starts a known
        /// transition at once instead of queueing it.
        /// </summary>
        private TransitionData m_currentTransition;

        private Queue<string> m_queuedTransitions = new Queue<string>();

        /// <summary>
        /// Shared by every controller; caches Animator.StringToHash results by trigger name.
        /// </summary>
        private static Dictionary<string, int> s_cachedHashes = new Dictionary<string, int>();

        public virtual void Awake()
        {
            Name = gameObject.name;
            m_animator = GetComponent<Animator>();
            // Names that collide after lowercasing, such as Show and show, keep a single entry.
            for(int i = 0; i<Transitions.Length; ++i)
            {
                string transition = Transitions[i].ToLower();
                if(!m_transitions.ContainsKey(transition))
                {
                    m_transitions.Add(transition, new TransitionData(transition));
                }
            }
        }

        public virtual void Update()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual bool IsModal()
        {
            return false;
        }

        public void Show(Action<Controller> callback = null)
        {
            Show("show", callback);
        }

        public void Show(string transitionName, Action<Controller> callback = null)
        {

            // Screens hidden in VR return here without activating, registering or calling back.
            if (ShouldHideInVR() && BootstrapMainUI.Instance.isVRMode)
            {
                return;
            }

            if (ControllerManager.Instance)
            {
                ControllerManager.Instance.RegisterController(this);
            }
            gameObject.SetActive(true);
            _onShown();
            // With a transition, the callback waits for it to finish; without one, it runs now,
            // before StartTransition, which then finds nothing to fire.
            if (_hasTransition(transitionName))
            {
                AddTransitionEventHandler(transitionName, delegate(Controller controller, string evt)
                {
                    if (callback != null)
                    {
                        callback(controller);
                    }

                });
            }
            else if (callback != null)
            {
                callback(this);
            }
            StartTransition(transitionName);
        }

        public void Hide(Action<Controller> callback = null)
        {
            Hide("hide", callback);
        }

        public void Hide(string transitionName, Action<Controller> callback = null)
        {
            // _onHidden runs before any animation, and the object is deactivated and unregistered
            // only after the callback, so a queued hide keeps the screen active until its turn
            // comes.
            _onHidden();
            if (_hasTransition(transitionName))
            {
                AddTransitionEventHandler(transitionName, delegate(Controller controller, string evt)
                {
                    if (callback != null)
                    {
                        callback(controller);
                    }
                    _close();
                });
            }
            else
            {
                if (callback != null)
                {
                    callback(this);
                }

                _close();
            }
            StartTransition(transitionName);
        }

        private bool _hasTransition(string transitionName)
        {
            return m_transitions.ContainsKey(transitionName.ToLower());
        }

        /// <summary>
        /// Unknown names play no animation and fire no callbacks. Queued mode waits behind a
        /// playing transition: calling Hide during show enqueues hide, and _onTransitionFinished
        /// starts it when show ends. Immediate mode fires the trigger and replaces the current
        /// transition; the replaced transition's callbacks stay pending in its list until that name
        /// completes again.
        /// </summary>
        public void StartTransition(string transitionName, TransitionMode mode = TransitionMode.Queued)
        {
            transitionName = transitionName.ToLower();
            if (!m_transitions.ContainsKey(transitionName))
            {
                _triggerTransitionEvents(transitionName);
            }
            else if (mode == TransitionMode.Queued && m_currentTransition != null)
            {
                //If we are in a transition and we are queueing we don't start a transition
                m_queuedTransitions.Enqueue(transitionName);
            }
            else
            {
                _triggerAnimation(transitionName);
                m_currentTransition = m_transitions[transitionName];
            }
        }

        /// <summary>
        /// The name must be in Transitions, or the dictionary indexer throws; Show and Hide check
        /// _hasTransition first for this reason.
        /// </summary>
        public void AddTransitionEventHandler(string transitionName, TransitionEventHandler handler)
        {
            m_transitions[transitionName.ToLower()].Handlers.Add(handler);
        }

        public virtual void OnBackPressed()
        {
        }

        protected void _addEventHandler(int evt, Action<Controller> handler)
        {
            // Replaces any earlier handler, so only the latest registration for an event is ever
            // called.
            if (m_eventHandlers.ContainsKey(evt))
            {
                m_eventHandlers[evt] = handler;
            }
            else
            {
                m_eventHandlers.Add(evt, handler);
            }
        }
        
        protected bool _isChangingPages()
        {
            if (MyScroll != null && MyScroll.ChangingPages)
            {
                return true;
            }
            return false;
        }

        protected void _triggerHandlerIfPresent(int evt)
        {
            // Presses during a page change are dropped, not deferred.
            if(_isChangingPages())
            {
                return;
            }

            RALRENORDebug.Trace("_triggerHandlerIfPresent:" + evt);

            Action<Controller> handler;
            if (m_eventHandlers.TryGetValue(evt, out handler))
            {
                handler(this);
            }
        }

        /// <summary>
        /// Does nothing when there is no Animator; each trigger name's hash is computed once and
        /// then reused from s_cachedHashes.
        /// </summary>
        protected void _triggerAnimation(string trigger)
        {
            if (m_animator == null)
            {
                return;
            }

            int transitionHash = 0;
            if (!s_cachedHashes.TryGetValue(trigger, out transitionHash))
            {
                transitionHash = Animator.StringToHash(trigger);
                s_cachedHashes.Add(trigger, transitionHash);
            }
            _triggerAnimation(transitionHash);
        }

        protected void _triggerAnimation(int triggerHash)
        {
            if (m_animator == null)
            {
                return;
            }
            m_animator.SetTrigger(triggerHash);
        }

        /// <summary>
        /// Throws when no transition is playing or when the reported name differs, ignoring case,
        /// from the current one. The current transition is cleared before its callbacks run, so a
        /// callback may start a new transition at once; the queue is used only if none did.
        /// </summary>
        protected void _onTransitionFinished(string transitionName)
        {
            if (m_currentTransition == null)
            {
                throw new Exception("Transition " + transitionName + "finished but controller " + name + " thinks it doesn't currently have a transition.");
            }
            else if (m_currentTransition.Name != transitionName.ToLower())
            {
                throw new Exception("Transition finished but controller " + name + " thinks it is on a different transition: " + m_currentTransition.Name + " vs " + transitionName);
            }
            else
            {
                string finishedTransition = m_currentTransition.Name;
                m_currentTransition = null;
                _triggerTransitionEvents(finishedTransition);
                if (m_currentTransition == null && m_queuedTransitions.Count > 0)
                {
                    StartTransition(m_queuedTransitions.Dequeue());
                }
            }
        }

        private void _close()
        {
            if (ControllerManager.Instance != null)
            {
                ControllerManager.Instance.UnregisterController(this);
            }
            gameObject.SetActive(false);
        }

        private void _triggerTransitionEvents(string transition)
        {
            TransitionData transitionData;
            if(m_transitions.TryGetValue(transition, out transitionData))
            {
                List<TransitionEventHandler> handlers = transitionData.Handlers;
                // Swapping in a fresh list before invoking means callbacks added during invocation
                // wait for the next completion instead of running now.
                transitionData.Handlers = new List<TransitionEventHandler>();
                for(int i=0; i<handlers.Count; ++i)
                {
                    handlers[i].Invoke(this, transition);
                }
            }
        }

        protected virtual void _onShown() {}
        protected virtual void _onHidden() {}

        public virtual void OnPush() { }
        public virtual void OnPop() { }
        public virtual void OnScrollClosed() { }

        /// <summary>
        /// Subclasses return true to make Show do nothing in VR mode.
        /// </summary>
        protected virtual bool ShouldHideInVR()
        {
            return false;
        }
    }
}
