/*
 * Tracks frame rate as a singleton MonoBehaviour. Each Update smooths the unscaled frame time
 * twice: first with a moving average weighted 0.1, then with a lerp toward that result by 1 -
 * Smoothness.
 */
using System;
using UnityEngine;

public class FPSTracker : SingletonBehaviour<FPSTracker>
{
    public int FakeSlow;

    /// <summary>
    /// Both averages start at zero, so these values read infinity until the first Update.
    /// </summary>
    public float InstantaneousFps => 1f / m_deltaTime;
    public float SmoothedFps => 1f / m_smoothedDeltaTime;
    public float Smoothness = .9f;

    private float          m_deltaTime;
    private float          m_smoothedDeltaTime;

    private Func<float, float> m_movingAverage;

    public void Awake()
    {
        m_movingAverage = MathUtil.MovingAverage(5);
    }


    public void Update()
    {
        m_deltaTime += (Time.unscaledDeltaTime - m_deltaTime) * .1f;
        m_smoothedDeltaTime = Mathf.Lerp(m_smoothedDeltaTime, m_deltaTime, 1 - Smoothness);


        for (int i = 0; i < FakeSlow; i++)
        {
            Debug.Log($"faking being slow, here's a print for you:{i}");
        }
    }
}
