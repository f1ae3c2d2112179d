/*
 * Flashes a text between two colors for a fixed time, then restores the color it had on Awake.
 */
using TMPro;
using UnityEngine;

namespace RALRENOR
{
public partial class ChooserWidgetText : MonoBehaviour
    {
        public TextMeshProUGUI TextComponent;
        
        public float TotalFlashDuration;
        public float SingleFlashDuration;

        private float m_totalFlashTimeRemaining;
        private float m_timeToFlashSwitchRemaining;
        private bool m_isFlashing;

        private void Awake()
        {
            m_originalColor = TextComponent.color;
            m_isFlashing = false;
        }

        private void Update()
        {
            if (!m_isFlashing)
            {
                return;
            }

            float deltaTime = Time.deltaTime;

            // With TotalFlashDuration = 1 and SingleFlashDuration = 0.25, the color flips about
            // every 0.25 s, three times after the initial "on", and is then restored.
            m_totalFlashTimeRemaining -= deltaTime;

            if (m_totalFlashTimeRemaining <= 0)
            {
                m_isFlashing = false;
                TextComponent.color = m_originalColor;
                return;
            }

            m_timeToFlashSwitchRemaining -= deltaTime;

            if (m_timeToFlashSwitchRemaining <= 0)
            {
                m_timeToFlashSwitchRemaining = SingleFlashDuration;
                // If anything else changed the text color, the next flip always goes to
                // FlashOnColor.
                TextComponent.color = (TextComponent.color == FlashOnColor) ? FlashOffColor : FlashOnColor;
            }

        }

        public void FlashText()
        {
            m_isFlashing = true;
            m_totalFlashTimeRemaining = TotalFlashDuration;
            m_timeToFlashSwitchRemaining = SingleFlashDuration;
            TextComponent.color = FlashOnColor;
        }

        public bool IsFlashing()
        {
            return m_isFlashing;
        }
    }
}
