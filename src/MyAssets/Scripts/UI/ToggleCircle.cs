/*
 * Moves one marker circle onto whichever toggle is on. Awake, which can also be run from the
 * inspector, replaces any earlier circle with a new one. Each frame, Update reparents the circle
 * to the Image at the index of the first toggle that is on and sizes it Size by Size. Toggles and
 * Images are matched by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace RALRENOR.UI
{
    public class ToggleCircle : MonoBehaviour
    {
        public GameObject CirclePrefab;
        public List<Toggle> Toggles;
        public List<Image> Images;
        public int Size = 210;

        private GameObject m_circle;

        [Button]
        private void Awake()
        {
            Destroy ( m_circle );
            m_circle = Instantiate ( CirclePrefab, Toggles[0].transform );
            m_circle.transform.localScale = Vector3.one;
        }

        private void Update()
        {
            int activeToggleIndex = Toggles.FindIndex ( ( t ) => { return t.isOn; } );

            if( activeToggleIndex != -1 ) {
                m_circle.transform.SetParent ( Images[activeToggleIndex].transform, false );
                m_circle.GetComponent<RectTransform>().sizeDelta = Vector2.one * Size;
            }
        }

        [Button]
        void Test()
        {
            int activeToggleIndex = Toggles.FindIndex ( ( t ) => { return t.isOn; } );
            Toggles[activeToggleIndex].isOn = false;
            // Moves to the next toggle and wraps around: with 3 toggles, index 2 moves to 0.
            activeToggleIndex = (activeToggleIndex + 1) % Toggles.Count;
            Toggles[activeToggleIndex].isOn = true;
        }
    }
}
