/*
 * Sets a uniform scale from an AnimationCurve read over EndTime seconds. When progress reaches 1
 * it calls every registered handler and disables itself.
 */
using System.Collections.Generic;
using UnityEngine;


public class ScaleOverTime : MonoBehaviour
{
    public delegate void DoneResizing();
    public AnimationCurve Curve;
    public float EndTime = 1.0f;


    List<DoneResizing> m_resizeCallbacks = new List<DoneResizing>();
    float m_progress = 0.0f;

    void Update()
    {
        // Progress is normalised, so the curve is read from 0 to 1. With EndTime 2, each second
        // adds 0.5 and the end comes after two seconds.
        m_progress += (Time.deltaTime / EndTime);
        var newScale = Curve.Evaluate(m_progress);
        gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);

        if (m_progress >= 1.0f)
        {
            for (int i = 0; i < m_resizeCallbacks.Count; ++i)
            {
                m_resizeCallbacks[i]();
            }
            // Disabling stops Update, so handlers fire once. m_progress is never reset, so
            // re-enabling the component fires them again on its next frame.
            this.enabled = false;
        }
    }

    public void AddHandler(DoneResizing delegateDone)
    {
        m_resizeCallbacks.Add(delegateDone);
    }
}
