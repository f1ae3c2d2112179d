/*
 * Singleton UI component that holds the paper scroll and two arrow buttons; ToggleArrowsActive
 * shows or hides both arrows' GameObjects together.
 */
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    public class MainUI : SingletonBehaviour<MainUI>
    {
        public PaperScroll PaperScroll;
        public Button LeftArrow;
        public Button RightArrow;

        private void Awake()
        {
        }

        public void ToggleArrowsActive(bool active)
        {
            LeftArrow.gameObject.SetActive(active);
            RightArrow.gameObject.SetActive(active);
        }
    }
}
