/*
 * Picks one active goal per frame from a priority-ordered list and drives it. Goals are keyed by
 * insertion index and sorted in descending order, so Update scans from the most recently added
 * goal downward. It starts the first goal that can begin and is allowed to interrupt the current
 * one, and stops scanning when it reaches the current goal while that goal is still usable. Only
 * the selected goal receives Update and FixedUpate calls, and Pause/Resume stop selection and
 * forward to that goal. One GoalContext instance is shared by all goals and is passed by ref only
 * to Begin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Entities.AI
{
    /// <summary>
    /// Carries state from one goal to the next; GoalSelector keeps a single instance and hands it
    /// to every Begin call.
    /// </summary>
    public class GoalContext
    {
        public bool WasAttacking;
        public float TimeRemainingBeforeAttack;
    }
    
    public class GoalSelector
    {
        /// <summary>
        /// Reverses the int ordering so the SortedList keeps its largest key first.
        /// </summary>
        private class PriorityComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                return y.CompareTo(x);
            }
        }

        private GoalContext m_goalContext;
        private SortedList<int, Goal> m_goals;
        private Goal m_currentGoal;
        private bool m_paused;
        
        public GoalSelector()
        {
            m_goals = new SortedList<int, Goal>(new PriorityComparer());
            m_goalContext = new GoalContext();
            m_paused = false;
        }

        public void AddGoal(Goal goal)
        {
            // The key equals the current count, so keys run 0, 1, 2... in add order and the last
            // added goal is scanned first; for goals A, B, C added in that order the scan order is
            // C, B, A.
            int priority = m_goals.Count;
            m_goals.Add(priority, goal);
        }

        public Goal CurrentGoal
        {
            get { return m_currentGoal; }
        }

        public void OnEntityDestroyed(Entity destroyedEntity)
        {
            for (int i = 0; i < m_goals.Count; ++i)
            {
                m_goals.Values[i].OnEntityDestroyed(destroyedEntity);
            }
        }
        
        public void Pause()
        {
            m_paused = true;
            if (m_currentGoal != null)
            {
                m_currentGoal.Pause();
            }
        }

        public void Resume()
        {
            m_paused = false;
            if (m_currentGoal != null)
            {
                m_currentGoal.Resume();
            }
        }

        public void Update(float delta)
        {
            if (m_paused)
            {
                return;
            }
            
            // A goal that refuses interruption keeps running with no selection pass at all, even
            // after it stops being usable.
            if (m_currentGoal == null || m_currentGoal.CanInterrupt())
            {
                for (int i = 0; i < m_goals.Count; i++)
                {
                    Goal goal = m_goals.Values[i];
                
                    if (goal == m_currentGoal)
                    {
                        // Reaching the current goal means no higher-priority goal took over; if it
                        // is still usable, the lower goals are never checked.
                        if (goal.CanStillBeUsed())
                        {
                            break;
                        }
                    
                        // We were using this goal, but it can't be used any longer
                        goal.End();
                        // After ending, this same goal still falls through to CanBegin below and
                        // may begin again in this frame.
                        m_currentGoal = null;
                    }
                
                    // Process the higher priority goals first
                    if (goal.CanBegin())
                    {
                        // A higher-priority goal that can begin but is refused by CanInterruptBy
                        // is skipped, and the scan continues downward.
                        if (m_currentGoal == null || m_currentGoal.CanInterruptBy(goal))
                        {
                            if (m_currentGoal != null)
                            {
                                // Only write to our context when interupting, otherwise when our goal ends, it may restart for a few frames.
                                m_currentGoal.End();
                            }
                            goal.Begin(ref m_goalContext);
                            m_currentGoal = goal;
                            break;
                        }
                    }
                }
            }

            if (m_currentGoal != null)
            {
                // A goal selected in this pass also gets its first Update in the same frame as its
                // Begin.
                m_currentGoal.Update(delta);
            }
        }

        /// <summary>
        /// This does not check m_paused, so the current goal keeps receiving fixed-step calls while
        /// paused.
        /// </summary>
        public void FixedUpdate(float delta)
        {
            if (m_currentGoal != null)
            {
                m_currentGoal.FixedUpate(delta);
            }
        }
    }
}
