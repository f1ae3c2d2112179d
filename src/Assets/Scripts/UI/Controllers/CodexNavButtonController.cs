/*
 * One button in a codex navigation grid. SetData fills its sprites and localized label from a
 * CodexData entry and keeps that entry. A click fires CodexNavButtonPressed with this controller
 * as the source, so the listener can read CodexEntry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class CodexNavButtonController : Controller
    {
        public enum Event
        {
            CodexNavButtonPressed
        }

        public Button NavButton;
        public Image ButtonSprite;
        public Image HighlightSprite;
        public TMP_Text ButtonText;

        /// <summary>
        /// Set only by SetData, so it is null until then and a listener would read null for a click
        /// that comes earlier.
        /// </summary>
        public CodexData CodexEntry { get; private set; }

        public override void Awake()
        {
            base.Awake();

            if (NavButton != null)
            {
                NavButton.onClick.AddListener(_navButtonPressed);
            }
        }
	
        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        private void _navButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.CodexNavButtonPressed);
        }

        public void SetData(CodexData data)
        {
            ButtonSprite.sprite = data.ButtonSprite;
            HighlightSprite.sprite = data.HighlightSprite;
            ButtonText.SetLocTerm(data.PageTitle);

            CodexEntry = data;
        }
    }
}
