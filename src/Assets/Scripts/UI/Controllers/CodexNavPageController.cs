/*
 * Modal codex menu that lists links to other codex entries as buttons. SetupFromData stores the
 * navigation data, sets the title, and shows the info button only when the entry has an info page.
 * It then spawns one CodexNavButtonController per link and places them on the slots of a
 * MenuLayout matched to the link count. Clicks on those buttons come back through
 * _navButtonPressed and are passed on as CodexData to the handler set with
 * SetNavButtonPressedHandler. Back and tutorial presses are raised as Event values for the
 * handlers added with AddEventHandler.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class CodexNavPageController : Controller
    {
        public enum Event
        {
            BackButtonPressed,
            TutorialPressed
        }

        /// <summary>
        /// Each instance needs a CodexNavButtonController and a RectTransform, since SetupFromData
        /// reads both.
        /// </summary>
        public GameObject NavButtonPrefab;
        public Transform NavButtonArea;
        /// <summary>
        /// Candidate layouts, matched by how many PrimarySlots each has. The first one is the
        /// fallback, so the list must not be empty.
        /// </summary>
        public List<MenuLayout> NavButtonLayouts;
        public Button BackButton;
        public Button InfoButton;
        public Button TutorialButton;
        public TMP_Text TitleText;

        /// <summary>
        /// Kept so the info button can hand the current page's data to m_infoPressHandler.
        /// </summary>
        private CodexDataNavigation m_codexData;

        /// <summary>
        /// Unlike the back and tutorial events, these two handlers receive the CodexData itself
        /// rather than the controller that raised them.
        /// </summary>
        private Action<CodexData> m_navButtonPressedHandler;
        private Action<CodexData> m_infoPressHandler;

        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                // The back button calls OnBackPressed directly, so a click and the back action
                // share one path.
                BackButton.onClick.AddListener(OnBackPressed);
            }

            if (InfoButton != null)
            {
                InfoButton.onClick.AddListener(_infoButtonPressed);
            }

            if (TutorialButton != null)
            {
                TutorialButton.onClick.AddListener(_tutorialButtonPressed);
            }
        }

        public void SetupFromData(CodexDataNavigation codexData)
        {
            m_codexData = codexData;
            TitleText.SetLocTerm(codexData.PageTitle);
            InfoButton.gameObject.SetActive(codexData.HasInfoPage);
            // Picks the layout whose slot count equals the number of links; for example, four
            // links select the layout with four PrimarySlots.
            MenuLayout layout = _findLayout(codexData.CodexLinks.Count);

            for (int kCnt = 0; kCnt < codexData.CodexLinks.Count; kCnt++)
            {
                GameObject t_button = Instantiate(NavButtonPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position under the new parent.
                t_button.transform.SetParent(NavButtonArea, false);
                // Buttons past the layout's slot count, which can only happen with the fallback
                // layout, keep the prefab's own anchored position.
                if (kCnt < layout.PrimarySlots.Length)
                {
                    RectTransform buttonRect = t_button.GetComponent<RectTransform>();
                    RectTransform layoutRect = layout.PrimarySlots[kCnt].GetComponent<RectTransform>();

                    buttonRect.anchoredPosition3D = layoutRect.anchoredPosition3D;
                }

                CodexNavButtonController navButton = t_button.GetComponent<CodexNavButtonController>();
                // Each child shares this page's MyScroll, set before any of its events can fire.
                navButton.MyScroll = MyScroll;
                // The handler is registered before SetData and activation, so the button is wired
                // by the time it can be clicked.
                navButton.AddEventHandler(CodexNavButtonController.Event.CodexNavButtonPressed, _navButtonPressed);
                navButton.SetData(codexData.CodexLinks[kCnt]);
                t_button.SetActive(true);
            }
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        private void _tutorialButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.TutorialPressed);
        }

        public void SetNavButtonPressedHandler(Action<CodexData> handler)
        {
            m_navButtonPressedHandler = handler;
        }
	
        public void SetInfoPressedHandler(Action<CodexData> handler)
        {
            m_infoPressHandler = handler;
        }

        public override void OnBackPressed()
        {
            _close();
        }

        private void _infoButtonPressed()
        {   
            if (m_infoPressHandler != null)
            {
                m_infoPressHandler(m_codexData);
            }
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        private void _navButtonPressed(Controller source)
        {
            // Only the nav buttons created in SetupFromData register this handler, so any other
            // source is treated as a programming error and throws.
            CodexNavButtonController navButton = source as CodexNavButtonController;
            if (navButton == null)
            {
                throw new Exception("_navButtonPressed invoked but the invoking controller isn't a CodexNavButtonController");
            }

            if (m_navButtonPressedHandler != null)
            {
                m_navButtonPressedHandler(navButton.CodexEntry);
            }
        }

        // Modals should take over the screen, so we override IsModal and return true.
        public override bool IsModal()
        {
            return true;
        }

        /// <summary>
        /// Linear search that returns the first layout with exactly amount slots. When none
        /// matches, it logs a warning and returns the first layout, which throws if the list is
        /// empty.
        /// </summary>
        private MenuLayout _findLayout(int amount)
        {
            for (int kCnt = 0; kCnt < NavButtonLayouts.Count; kCnt++)
            {
                MenuLayout layout = NavButtonLayouts[kCnt];
                if (layout.PrimarySlots.Length == amount)
                {
                    return layout;
                }
            }

            Debug.LogWarning("No proper codex layout set for the amount of buttons / stats trying to be displayed");
            return NavButtonLayouts[0];
        }
    }
}
