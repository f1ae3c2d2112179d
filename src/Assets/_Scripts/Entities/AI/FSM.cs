using UnityEngine;
using UnityEngine.Assertions;

namespace RALRENOR.Entities.AI
{
    /// <summary>
    /// State machine that switches states lazily: a new state is entered on the next Update, never
    /// at the moment it is set.
    /// </summary>
    public class FSM
    {
        public interface IState
        {
            /// <summary>
            /// Called on the first frame that the state is started
            /// </summary>
            void OnEnter();

            /// <summary>
            /// Called every frame until a new state is started
            /// </summary>
            void OnUpdate(float delta);

            /// <summary>
            /// Called at the end of the current frame right before the new state is entered
            /// </summary>
            void OnExit();
        }
        
        private IState m_currState;
        private IState m_pendingState;
        
        public FSM(IState initialState)
        {
            // The initial state is not entered here; its OnEnter runs on the first Update, just
            // before its first OnUpdate.
            m_pendingState = initialState;
        }

        public void Update(float delta)
        {
            if (m_pendingState != null)
            {
                m_currState?.OnExit();
                m_currState = m_pendingState;
                m_currState.OnEnter();
                m_pendingState = null;
            }
            // Needs a state to have been entered; a null initial state makes the first Update
            // throw here.
            m_currState.OnUpdate(delta);
        }
    }
}
