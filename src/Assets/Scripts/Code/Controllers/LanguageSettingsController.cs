/*
 * Shows a language picker. Each button in LanguageButtons stands for a language through its
 * GameObject name. A click raises OnLanguageChange with that name and then recolors the buttons,
 * so the one whose name equals LocalizationManager.CurrentLanguage is highlighted. Awake also
 * sizes the scroll incrementer from the buttons, and Back raises BackPressed.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;


namespace RALRENOR.UI.Controllers
{
    using LanguageName = String;

    public class LanguageSettingsController : Controller
    {
        // Types:
        public enum Event
        {
            BackPressed   = 0
        }

        public delegate void LanguageChangeHandler(String newLanguage);

        /// <summary>
        /// Receives the clicked button's GameObject name as the language.
        /// </summary>
        public event LanguageChangeHandler OnLanguageChange;

        public ScrollbarIncrementer ScrollbarIncrementer; 
        public Button BackButton;
        public Color CurrLanguageColor = Color.white;
        public Color UnselectedLanguageColor = Color.gray;

        // NOTE: each button's name *must* be the name of the language in English (e.g. French)
        // When lanugages are added externally separate from this, this can be moved to code (searching through
        // localization database)
        [LabelText("Languages")]
        public Button[] LanguageButtons;

        // Unity:
        public override void Awake()
        {
            base.Awake();

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            // Highlights the current language before any click.
            _refreshColors();

            // A Unity object tests false when unassigned. Zero buttons leaves the element height
            // unchanged, and the count is then 0.
            if (this.ScrollbarIncrementer)
            {
                if (this.LanguageButtons.Length > 0)
                    this.ScrollbarIncrementer.ElementHeight = this.LanguageButtons[0].GetComponent<RectTransform>().rect.height;
                
                this.ScrollbarIncrementer.CurrentNumElements = this.LanguageButtons.Length;
                this.ScrollbarIncrementer.SetupStep();
            }

            for (int i = 0; i < LanguageButtons.Length; i++)
            {
                // Copied into a local inside the loop so each lambda keeps its own button;
                // capturing the shared loop variable i would give every lambda the final index.
                var btn = LanguageButtons[i];
                btn.onClick.AddListener(() => {

                    if( OnLanguageChange != null )
                    {
                        OnLanguageChange(btn.gameObject.name);
                    }

                    // Recolors right after the event, so the highlight moves only if a handler
                    // changed CurrentLanguage during the call.
                    _refreshColors();

                }
                    );
            }
        
        }

        void _refreshColors()
        {
            string currLanguage = LocalizationManager.CurrentLanguage;
            for( int i = 0; i < LanguageButtons.Length; i++ )
            {
                var btn = LanguageButtons[i];
                // Exact, case-sensitive comparison: "French" matches only a button named exactly
                // "French".
                if( btn.gameObject.name == currLanguage )
                {
                    btn.GetComponent<Image>().color = CurrLanguageColor;
                }
                else
                {
                    btn.GetComponent<Image>().color = UnselectedLanguageColor; 
                }
            }
        }

        // Public Methods:
        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        // Controller:
        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent((int)Event.BackPressed);
        }
    }
}
