/*
 * Holds one action, which PressButton runs, and a text that shows an integer countdown.
 * Registering again replaces the earlier action, and PressButton does nothing until an action is
 * set.
 */
using UnityEngine;
using System;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class AutoPressController : MonoBehaviour
    {
        private System.Action m_actionToRun;
        public TMP_Text CountDownTimerText;

        public void RegisterActionToRun( System.Action act)
        {
            m_actionToRun = act;
        }


        public void PressButton()
        {
            if( m_actionToRun != null ) {
                m_actionToRun();
            }
        }

        public void SetTimerText( int timeToDisplay )
        {
            CountDownTimerText.text = timeToDisplay.ToString();
        }
    }
}
