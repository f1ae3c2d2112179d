/*
 * Makes a dying unit blink on and off faster or slower over TimeToDeath seconds, following
 * FlashOutFrequencyCurve, and can add a ScaleOverTime component that follows ScaleCurve over the
 * same time. SetUnit must be called before the first flash, and AddObjectToTrack registers up to
 * four extra objects that are hidden and shown together with the unit. Update only counts time and
 * triggers flashes; no step in this class removes the object.
 */
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR.Util
{
    public class DeathOMaticScript : MonoBehaviour
    {
        public bool FlashOut;
        public float TimeToDeath = 1f;
        public bool Scale;

        public AnimationCurve FlashOutFrequencyCurve;
        public AnimationCurve ScaleCurve;
        GameObject[] m_additionalObjects = new GameObject[4];

        /// <summary>
        /// Static, so the limit of ten logged exceptions is shared by every instance.
        /// </summary>
        public static int m_exceptionCount = 0;

        private float m_currentTime;
        private float m_elapsedFlashTime;
        bool m_currentlyInvisible;

        ScaleOverTime m_scaleOverTime;

        Unit m_unit;
        int m_numAdditionalObjects;

        const int MAX_ADDITIONAL_OBJECTS_TO_TRACK = 4;
        
        public void SetUnit(Unit unit)
        {
            m_unit = unit;
        }

        private void Start()
        {
            m_currentTime = 0;
            m_currentlyInvisible = false;

            if (Scale)
            {
                m_scaleOverTime = gameObject.AddComponent<ScaleOverTime>();
                m_scaleOverTime.EndTime = TimeToDeath;
                m_scaleOverTime.Curve = ScaleCurve;
            }
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            m_currentTime += dt;

            if (FlashOut)
            {
                // The curve is sampled on normalized time, so 0.5 s into a 1 s TimeToDeath samples
                // it at 0.5.
                float flashFrequency = FlashOutFrequencyCurve.Evaluate(m_currentTime / TimeToDeath);
                m_elapsedFlashTime += dt;

                // A frequency of 4 gives a toggle every 0.25 s; a frequency of 0 gives positive
                // infinity, so no flash happens.
                float timeToFlash = 1f / flashFrequency;

                if (m_elapsedFlashTime >= timeToFlash)
                {
                    _flash();
                    // Resetting to zero rather than subtracting drops any overshoot, so flashes
                    // can run slightly slower than the curve asks.
                    m_elapsedFlashTime = 0f;
                }
            }
        }

        private void _flash()
        {
            try
            {
                m_currentlyInvisible = !m_currentlyInvisible;

                // The visibility flag has already flipped, so with no renderer the state keeps
                // alternating without showing anything.
                if (m_unit.Renderer != null)
                {
                    if (m_currentlyInvisible)
                    {
                        for (int i = 0; i < m_numAdditionalObjects; i++)
                        {
                            m_additionalObjects[i].SetActive(false);
                        }

                        m_unit.Renderer.HideUnit();
                    }
                    else
                    {
                        for (int i = 0; i < m_numAdditionalObjects; i++)
                        {
                            m_additionalObjects[i].SetActive(true);
                        }

                        m_unit.Renderer.ShowUnit();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Only the first ten exceptions across all instances are logged; later ones are
                // swallowed.
                if (m_exceptionCount++ < 10)
                {
                    Debug.Log("exception:" + name);
                    Debug.LogException(e);
                }
            }
        }

        public void AddObjectToTrack(GameObject go)
        {
            // Capacity is four; a fifth object is logged as an error and ignored.
            if (m_numAdditionalObjects >= MAX_ADDITIONAL_OBJECTS_TO_TRACK)
            {
                RALRENORLog.Error("Adding too many objects to track in death-o-matic script");
                return;
            }
            m_additionalObjects[m_numAdditionalObjects] = go;
            m_numAdditionalObjects++;
        }
    }
}
