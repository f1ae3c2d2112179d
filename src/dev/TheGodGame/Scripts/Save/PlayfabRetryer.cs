/*
 * Queues actions to retry after PlayFab throttling or availability errors and runs them one at a
 * time from Unity's Update loop. Each new action waits 20 seconds plus the square of the queue
 * length at the moment it is added. Only the action at the head counts down, so waits add up along
 * the queue.
 */
using PlayFab;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayfabRetryer : SingletonBehaviour<PlayfabRetryer>
{
    List<RetryAction> m_actionToRun = new List<RetryAction>();

    public void Retry(System.Action actionToRetry)
    {
        // An empty queue gives 20 seconds. With three actions waiting, the wait is 20 + 9 = 29
        // seconds, and that countdown only starts once all earlier entries have run.
        float queueTime = 20 + m_actionToRun.Count * m_actionToRun.Count;
        RetryAction action = new RetryAction(queueTime, actionToRetry);

        Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " Retry added, queueTime: " + queueTime + ", m_actionToRun.Count: " + m_actionToRun.Count);
        m_actionToRun.Add(action);
    }

    void Update()
    {
        if (m_actionToRun.Count > 0)
        {
            // Unscaled time keeps the countdown running when the time scale is changed or set to
            // zero.
            m_actionToRun[0].m_queueTime -= Time.unscaledDeltaTime;
            Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " m_actionToRun[0].m_queueTime: " + m_actionToRun[0].m_queueTime);
            if (m_actionToRun[0].m_queueTime <= 0)
            {
                // The action runs before it is removed. A retry that queues itself again therefore
                // lands behind the rest, and its delay counts the head still in the list.
                m_actionToRun[0].m_actionToRun();
                m_actionToRun.RemoveAt(0);

                Debug.Log("#PLAYFAB# " + __FUNCTION_._ + " Executing QueuedAction, m_actionToRun.Count: " + m_actionToRun.Count);
            }
        }
    }

    public class RetryAction
    {
        public float m_queueTime;
        public System.Action m_actionToRun;

        public RetryAction(float queueTime, System.Action actionToRun)
        {
            m_queueTime = queueTime;
            m_actionToRun = actionToRun;
        }
    }
}
