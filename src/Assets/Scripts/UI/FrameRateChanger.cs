/*
 * Inspector buttons for changing the global time scale and the target frame rate at run time.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.Util
{
    public class FrameRateChanger : MonoBehaviour
    {
        [Button]
        public void SetTimescale(float timescale)
        {
            Time.timeScale = timescale;
        }

        [Button]
        public void SetFramerate(int framerate)
        {
            Application.targetFrameRate = framerate;
            // vSync is turned off because Unity ignores targetFrameRate while vSyncCount is
            // nonzero.
            QualitySettings.vSyncCount = 0;
        }
    }
}
