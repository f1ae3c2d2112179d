/*
 * Unity component that hosts a DelayedActionHandler: AddAction queues an action with a delay, and
 * every frame Update advances the handler by Time.deltaTime.
 */
using System;
using UnityEngine;
using RALRENOR.Util;

namespace RALRENOR.Units
{
    public class DelayedActionBehaviour : MonoBehaviour
    {
        public void Update()
        {
            m_delayedActionHandler.UpdateDelayedActions(Time.deltaTime);
        }

        public void AddAction(System.Action action, float time)
        {
            m_delayedActionHandler.Add(action, time);
        }

        private DelayedActionHandler m_delayedActionHandler = new DelayedActionHandler();
    }
}
