// Stand-in for Unity's Standard Assets (ImageEffects) and the Unity VR Samples (VRStandardAssets.Utils).
// DepthOfField renders nothing. VRCameraFade fades a colour over the view: nothing is drawn, but the fade runs
// in game time (Update, Time.deltaTime) and OnFadeComplete fires when it ends. Its overloads
// follow the game's calls: (duration), (duration, fadeAudio, flag) and (duration, fadeAudio, colour).
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
    }
}

namespace VRStandardAssets.Utils
{
    public class VRCameraFade : MonoBehaviour
    {
        public Color fadeColor = Color.black;

        private bool m_isFading;
        private float m_alpha;
        private float m_startAlpha;
        private float m_targetAlpha;
        private float m_duration;
        private float m_elapsed;

        public event Action OnFadeComplete;

        /// <summary>Opacity of the fade colour over the view: 0 clear, 1 fully faded.</summary>
        public float FadeAlpha
        {
            get { return m_alpha; }
        }

        public void FadeOut(float duration)
        {
            FadeOut(duration, false, fadeColor);
        }

        public void FadeOut(float duration, bool fadeAudio, bool flag)
        {
            FadeOut(duration, fadeAudio, fadeColor);
        }

        /// <summary>Fades the view to the colour over the duration.</summary>
        public void FadeOut(float duration, bool fadeAudio, Color color)
        {
            // fadeAudio is ignored; the samples' version also fades audio via mixer snapshots.
            fadeColor = color;
            _begin(1f, duration);
        }

        public void FadeIn(float duration)
        {
            FadeIn(duration, false, fadeColor);
        }

        public void FadeIn(float duration, bool fadeAudio, bool flag)
        {
            FadeIn(duration, fadeAudio, fadeColor);
        }

        /// <summary>Fades the view back from the colour over the duration.</summary>
        public void FadeIn(float duration, bool fadeAudio, Color color)
        {
            fadeColor = color;
            _begin(0f, duration);
        }

        protected virtual void Update()
        {
            if (!m_isFading)
            {
                return;
            }
            m_elapsed += Time.deltaTime;
            if (m_elapsed < m_duration)
            {
                m_alpha = Mathf.Lerp(m_startAlpha, m_targetAlpha, m_elapsed / m_duration);
                return;
            }
            _finish();
        }

        private void _begin(float targetAlpha, float duration)
        {
            // Mid-fade, restarts from the current alpha; the samples' version ignores a new fade
            // while one runs.
            m_startAlpha = m_alpha;
            m_targetAlpha = targetAlpha;
            m_duration = duration;
            m_elapsed = 0f;
            m_isFading = true;
            if (duration <= 0f)
            {
                _finish();
            }
        }

        private void _finish()
        {
            m_alpha = m_targetAlpha;
            m_isFading = false;
            Action handler = OnFadeComplete;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
