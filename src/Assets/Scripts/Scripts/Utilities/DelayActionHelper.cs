/*
 * Queues actions that run either after a delay in seconds or once a condition returns true.
 * UpdateDelayedActions is meant to be called once per frame; it counts delays down, runs every
 * ready action, then removes the ones that ran.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Util
{
    /// <summary>
    /// Simple class for adding delayed actions
    /// </summary>
    public class DelayedActionHandler
    {
        List<DelayedAction> m_delayedActions = new List<DelayedAction>();

        public void Add(Action action, float delay)
        {
            m_delayedActions.Add(new DelayedAction() {Action = action, Delay = delay});
        }

        /// <summary>
        /// For these entries only the condition decides readiness; the delay stays at zero and is
        /// ignored.
        /// </summary>
        public void Add(Action action, Func<bool> whenTrue)
        {
            m_delayedActions.Add(new DelayedAction() {Action = action, WhenTrue = whenTrue });
        }

        /// <summary>
        /// Will update delayed actions using Time.deltaTime
        /// </summary>
        /// <returns>True if any actions were performed</returns>
        public bool UpdateDelayedActions()
        {
            return UpdateDelayedActions(Time.deltaTime);
        }

        /// <summary>
        /// Will update delayed actions with a specified dt
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>True if any actions were performed</returns>
        public bool UpdateDelayedActions(float dt)
        {
            var anyActions = false;

            // Count is re-read on each pass, so actions added by an invoked action are reached in
            // the same pass and get the same dt subtracted.
            for (var i = 0; i < m_delayedActions.Count; i++)
            {
                var delayedAction = m_delayedActions[i];
                // Worked example: delay 0.5 with dt 0.2 gives 0.3, then 0.1, then -0.1, so the
                // action runs on the third update.
                delayedAction.Delay -= dt;

                if (delayedAction.IsReady())
                {
                    anyActions = true;
                    delayedAction.Invoked = true;
                    delayedAction.Action.Invoke();
                }
            }

            // Removal waits until after the loop so that indices do not shift while iterating.
            m_delayedActions.RemoveAll(s_actionReady);

            return anyActions;
        }

        public void Clear()
        {
            m_delayedActions.Clear();
        }

        /// <summary>
        /// A single static delegate reused by every RemoveAll call.
        /// </summary>
        static Predicate<DelayedAction> s_actionReady = (da) => da.Invoked;

        private class DelayedAction
        {
            public Action Action;
            public float Delay;
            public Func<bool> WhenTrue;
            public bool Invoked;

            public bool IsReady()
            {
                if (WhenTrue != null)
                    return WhenTrue();
                else
                    return Delay <= 0;
            }
        }
    }
}
