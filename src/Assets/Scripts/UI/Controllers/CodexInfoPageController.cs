/*
 * Modal codex page that shows a localized title and body text taken from a CodexData entry. The
 * on-screen back button and the back action both go through _close. _close fires the
 * BackButtonPressed event, so whoever registered a handler decides how the page is dismissed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class CodexInfoPageController : Controller
    {
        public enum Event
        {
            BackButtonPressed
        }

        public Button BackButton;
        public TMP_Text TitleText;
        public TMP_Text InfoText;

        public override void Awake()
        {
            base.Awake();
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(_backButtonPressed);
            }
        }

        /// <summary>
        /// Sets localization terms rather than literal text, so PageTitle and InfoPageText are
        /// resolved through localization.
        /// </summary>
        public void SetupFromData(CodexData codexData)
        {
            TitleText.SetLocTerm(codexData.PageTitle);
            InfoText.SetLocTerm(codexData.InfoPageText);
        }

        /// <summary>
        /// Forwards to the base class, keyed by the enum's integer value.
        /// </summary>
        public void AddEventHandler(Event evt, System.Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public override void OnBackPressed()
        {
            _close();
        }

        private void _backButtonPressed()
        {
            _close();
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        public override bool IsModal()
        {
            return true;
        }
    }
}
