/*
 * Animates the "_EffectAmount" shader float on MaskObject over MaxTime seconds, from 0 to 1 for
 * TransitionOut or 1 to 0 for TransitionIn, and raises OnTransitionComplete once at the end.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TransitionMaskFX : MonoBehaviour
{
    public GameObject MaskObject;

    public float MaxTime = 5.0f;

    float m_timer = 0;
    bool m_transitioning = false;

    float m_start = 0;
    float m_end = 1;

    public delegate void TransitionComplete();
    public event TransitionComplete OnTransitionComplete;
    
    public void TransitionOut()
    {
        m_transitioning = true;
        // Calling either transition part-way restarts from its fixed start value, not from the
        // current amount.
        m_timer = 0;
        m_start = 0.0f;
        m_end = 1.0f;
    }

    public void TransitionIn()
    {
        m_transitioning = true;
        m_timer = 0;
        m_start = 1.0f;
        m_end = 0.0f;
    }

    private void Awake()
    {
        // Runs in Awake so the material is cached before Update first sets the float.
        SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnObject(MaskObject, "");
    }

    private void Update()
    {
        if (m_transitioning)
        {
            m_timer += Time.deltaTime;

            float progress = m_timer / MaxTime;
            // Mathf.Lerp clamps, so an overshooting last frame still writes exactly the end value;
            // at 2.5 s of 5 s, TransitionOut writes 0.5.
            float value = Mathf.Lerp(m_start, m_end, progress);
            ShaderHelper.SetFloat(MaskObject, "_EffectAmount", value);
            if (progress >= 1.0f)
            {
                m_transitioning = false;
                m_timer = 0;
                if (OnTransitionComplete != null)
                {
                    OnTransitionComplete();
                }
            }
        }
    }
}
