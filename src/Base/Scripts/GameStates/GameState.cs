/*
 * Hierarchical state machine built from the Unity object tree: each GameState's direct child
 * objects that carry a GameState become its sub-states. Only the root, a state with no parent, is
 * driven by Unity's Update. Each frame it runs its own update and then recursively updates its
 * current sub-state. SwitchState only queues a sub-state, and the switch takes effect in the
 * parent's next _internalUpdate. There the old branch is exited and deactivated, and the new one
 * is activated and entered. Subclasses hook in through _onEnterState, _onUpdateState and
 * _onExitState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace RALRENOR.GameStates
{
    public class GameState : Sirenix.OdinInspector.SerializedMonoBehaviour
    {
        public GameState InitialSubState;

        public GameState ParentState { get; private set; }

        private List<GameState> m_subStates = null;
        private GameState m_currSubState = null;
        private GameState m_pendingSubState = null;

        public string Name
        {
            get { return gameObject.name; }
        }

        /// <summary>
        /// Children without a GameState component are skipped, and m_subStates stays null if no
        /// child qualifies.
        /// </summary>
        public virtual void Awake()
        {
            // Build sub-state list.
            for (int i = 0; i < transform.childCount; ++i)
            {
                var childTransform = transform.GetChild(i);
                var child = childTransform.GetComponent<GameState>();

                if (child != null)
                {
                    if (m_subStates == null)
                        m_subStates = new List<GameState>();

                    child.ParentState = this;
                    m_subStates.Add(child);

                    // Every sub-state except the initial one is deactivated here, so it stays
                    // dormant until it is switched to.
                    if (child != InitialSubState)
                        child.gameObject.SetActive(false);
                }
            }
        }

        public void OnEnable()
        {
            // This also fires when _internalUpdate activates this state, so its initial sub-state
            // is queued before its own _onEnterState runs.
            if (InitialSubState != null)
                SwitchState(InitialSubState);
        }

        public virtual void Update()
        {
            // Sub-states are updated by their parent's _internalUpdate, so skipping them here
            // keeps them from being updated twice.
            if (ParentState == null)
            {
                float delta = Time.deltaTime;
                _internalUpdate(delta);
            }
        }

        public void SwitchState(GameState newState)
        {
            var traceStates = UserInfo.Current.TraceStates;

            if (newState == null)
                throw new System.Exception("Tried to switch to null state");

            if (m_subStates.Contains(newState) == false)
                throw new System.Exception("Tried to switch to a GameState (" + newState.name + ") that's not a direct child of parent state (" + name + ")");

            // Only the last request made before the parent's next update takes effect; earlier
            // ones are overwritten.
            m_pendingSubState = newState;
        }

        public void SwitchState(string stateName)
        {
            SwitchState(GetSubStateWithName(stateName));
        }

        public void SwitchState<TSubState>()
        {
            var subState = this.GetSubStateOfType<TSubState>();
            SwitchState(subState);
        }

        public GameState GetSubStateWithName(string stateName)
        {
            for (int i = 0; i < m_subStates.Count; ++i)
            {
                var state = m_subStates[i];

                if (state.Name == stateName)
                {
                    return state;
                }
            }

            return null;
        }

        public GameState GetSubStateOfType<TSubState>()
        {
            for (int i = 0; i < m_subStates.Count; ++i)
            {
                var state = m_subStates[i];

                if (state is TSubState)
                {
                    return state as GameState;
                }
            }
            return null;
        }

        public GameState GetSiblingStateWithName(string stateName)
        {
            if (ParentState == null)
                return null;

            if (ParentState.m_subStates == null)
                return null;

            for (int i = 0; i < ParentState.m_subStates.Count; ++i)
            {
                var state = ParentState.m_subStates[i];

                if (state.Name == stateName)
                {
                    return state;
                }
            }

            return null;
        }

        protected virtual void _onEnterState()
        {
        }

        protected virtual void _onExitState()
        {
        }

        protected virtual void _onUpdateState(float delta)
        {
        }

        protected void _leaveStateWithTransition(RALRENOR.UI.Controllers.Controller transitioningController, GameState nextState)
        {
            if (nextState == null)
                throw new System.Exception("Tried to switch to null state");

            // The switch waits for the controller's "hide" callback, and nextState must be a
            // sibling because it is queued on the parent.
            transitioningController.Hide("hide", (RALRENOR.UI.Controllers.Controller ctrl) =>
            {
                ParentState.SwitchState(nextState);
            });
        }

        void _internalUpdate(float delta)
        {
            // Pending switches are checked after this state's own update but before the
            // sub-state's, so a switch a sub-state requests during its update takes effect on the
            // following frame.
            _onUpdateState(delta);

            if (m_pendingSubState != null)
            {
                if (m_currSubState != null)
                {
                    // For example, switching from A (currently in A1) to B exits A and then A1,
                    // deactivating each, before B is activated and entered.
                    _recurseExitState(m_currSubState);
                }

                m_currSubState = m_pendingSubState;
                // Activating fires the sub-state's OnEnable, so its own initial sub-state is
                // already queued and is entered when it is updated just below in the same frame.
                m_currSubState.gameObject.SetActive(true);
                m_currSubState._onEnterState();

                m_pendingSubState = null;
            }

            if (m_currSubState != null)
            {
                m_currSubState._internalUpdate(delta);
            }
        }

        void _recurseExitState(GameState state)
        {
            state.gameObject.SetActive(false);
            state._onExitState();

            if (state.m_currSubState != null)
            {
                _recurseExitState(state.m_currSubState);
            }

            // Clearing this means a later re-entry starts from the initial sub-state that OnEnable
            // queues, rather than resuming the old one.
            state.m_currSubState = null;
        }

        public GameState CurrentSubState
        {
            get { return m_currSubState; }
        }

        public bool IsInState<T>()
        {
            // Checks only the current direct sub-state; a queued switch and deeper descendants are
            // not considered.
            return this.CurrentSubState is T;
        }
    }

    /// <summary>
    /// Plain data for one seat's state name, time and GodGUID; being Serializable lets Unity and
    /// JsonUtility serialize its public fields.
    /// </summary>
    [System.Serializable]
    public class GamePlayStateInfo
    {
        public int SeatNumber;
        public string GodGUID;
        public string StateName;
        public float StateTime;

        public GamePlayStateInfo(int seatNumber, string stateName, float stateTime, string godGUID)
        {
            SeatNumber = seatNumber;
            StateName = stateName;
            StateTime = stateTime;
            GodGUID = godGUID;
        }
    }
}
