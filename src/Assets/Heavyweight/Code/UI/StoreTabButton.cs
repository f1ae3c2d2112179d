/*
 * A store tab that shows its highlight at full colour when selected and is dimmed with no
 * highlight otherwise; Awake records the starting scale and colour, then deselects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.Shop
{
    //@CTK Exclude Class
    public partial class StoreTabButton : MonoBehaviour
    {
        public GameObject Highlight;
        public float DimAmount = 0.9f;
        public float SelectedScale = 2.0f;
        public string TitleText;
        public string DescriptionText;
        public Sprite TitleIcon;

        private Image m_image;
        private bool m_selected;

        private Vector3 m_originalScale;
        private Color m_originalColor;

        public void Awake()
        {
            m_originalScale = transform.localScale;

            m_image = GetComponent<Image>();

            m_originalColor = m_image.color;

            Deselect();
        }

        public void Select()
        {
            Highlight.SetActive(true);
            m_image.color = m_originalColor;
            m_selected = true;
        }

        public void Deselect()
        {
            Highlight.SetActive(false);
            // Multiplying a Color scales alpha too, so DimAmount 0.9 turns opaque white into (0.9,
            // 0.9, 0.9, 0.9).
            m_image.color = m_originalColor*DimAmount;
            transform.localScale = m_originalScale;
            m_selected = false;
        }

        public void LateUpdate()
        {
            if (m_selected)
            {
                // Reapplied every LateUpdate so the enlarged scale overrides changes made earlier
                // in the frame; Select only sets the flag, while Deselect restores the original
                // scale directly.
                transform.localScale = m_originalScale*SelectedScale;
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
