/*
 * Holds what the 2D and VR card visuals have in common: the recharge timer, the lock icon, and
 * pass-throughs to the info bar. Subclasses create m_infoBar in Init and fill it from the card in
 * _updateCardData, which runs whenever Card is assigned. The widget and card references are
 * injected through SetWidget and the Card setter. Everything that differs between flat and spatial
 * UI is left abstract.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VR;
using TMPro;
using UnityEngine.Animations;
using I2.Loc;

namespace RALRENOR
{
    /// <summary>
    /// This base class was created to support supporting a 2D and 3D UI for ChooserWidgetElementVisuals.
    /// This base class should be kept as small as possible since it's used for both a 2D and 3D UI.
    /// </summary>
    public abstract partial class ChooserWidgetElementVisualsBase : MonoBehaviour
    {
        public ContextCursor RechargeTimer;
        public TMP_Text RechargeStatusText;
        public string ChargingText;
        public string ChargedText;

        public Transform UnitPositionLocator;

        public GameObject LockIconPrefab;

        /// <summary>
        /// Created by the subclass's Init. Every info-bar pass-through below dereferences it, so
        /// Init must have run before any of them are called.
        /// </summary>
        protected IChooserWidgetElementInfoBar m_infoBar;
        protected ChooserWidgetElement m_card;
        /// <summary>
        /// Set through SetWidget; the 2D pointer handlers and the VR tooltip read it, so it must be
        /// assigned before input or selection reaches this card.
        /// </summary>
        protected ChooserWidget m_widget;
        protected GameObject m_lockObject;
        protected TMP_Text m_lockObjectText;
        protected Animator m_animator;

        public Transform GetBase
        {
            get
            {
                return transform;
            }
        }

        public ChooserWidgetElement Card
        {
            get
            {
                return m_card;
            }
            // Assigning a card immediately refreshes the info bar, so it needs both m_infoBar and
            // a card whose Data is set.
            set
            {
                m_card = value;
                _updateCardData();
            }
        }

        public IChooserWidgetElementInfoBar GetInfoBar()
        {
            return m_infoBar;
        }
        public Color GetValidTextColor()
        {
            return ValidTextColor;
        }
        public Color GetInvalidTextColor()
        {
            return InvalidTextColor;
        }
        public ContextCursor GetRechargeTimer()
        {
            return RechargeTimer;
        }
        public TMP_Text GetRechargeStatusText()
        {
            return RechargeStatusText;
        }
        public string GetChargingText()
        {
            // ChargingText and ChargedText hold localization keys, translated again on every call,
            // so a language change is picked up.
            return LocalizationManager.GetTranslation(this.ChargingText);
        }
        public string GetChargedText()
        {
            return LocalizationManager.GetTranslation(this.ChargedText);
        }

        public void FlashSpawnCostText()
        {
            m_infoBar.FlashSpawnCostText();
        }
        public bool IsSpawnCostFlashing()
        {
            return m_infoBar.IsSpawnCostFlashing();
        }
        public void SetSpawnCost(int cost)
        {
            m_infoBar.SetSpawnCost(cost);
        }
        public void SetSpawnCostTextColor(Color color)
        {
            m_infoBar.SetSpawnCostTextColor(color);
        }
        public void FlashPopCapText()
        {
            m_infoBar.FlashPopCapText();
        }
        public bool IsPopCapFlashing()
        {
            return m_infoBar.IsPopCapFlashing();
        }
        public void SetPopCap(int cap)
        {
            m_infoBar.SetPopCap(cap);
        }
        public void SetPopCapInfinite()
        {
            m_infoBar.SetPopCapInfinite();
        }
        public void SetPopCapTextColor(Color color)
        {
            m_infoBar.SetPopCapTextColor(color);
        }

        /// <summary>
        /// Needs RechargeTimer assigned in the inspector; there is no null check.
        /// </summary>
        public void SetRechargeVisuals(bool visibility)
        {
            if (visibility)
            {
                RechargeTimer.Show();
            }
            else
            {
                RechargeTimer.Hide();
            }
        }

        public void SetWidget(ChooserWidget widget)
        {
            m_widget = widget;
        }

        /// <summary>
        /// Greys the card out, hides its info bar and shows a lock icon. The icon is instantiated
        /// under this card only on the first call and is simply reactivated on later calls.
        /// </summary>
        public void LockCardVisually()
        {
			ToggleDisabledAppearance(true);
            GetInfoBar().GetGameObject().SetActive(false);
            if (m_lockObject == null)
            {
                m_lockObject = GameObject.Instantiate(LockIconPrefab, gameObject.transform);
                m_lockObjectText = m_lockObject.GetComponentInChildren<TMP_Text>();
                // The level text is enabled only when the current profile reports the card's
                // unlock level as locked. It then uses the "MNU_Lvl" localization term with
                // parameter "X" set to that level, so the check and the text are fixed at the
                // first lock.
                var islocked = PlayerProfile.CurrentPlayer.IsLevelLocked(m_card.Data.UnlockLevel);
                if (m_lockObjectText)
                {
                    m_lockObjectText.enabled = islocked;
                    if (islocked)
                    {
                        this.m_lockObjectText.SetLocTerm("MNU_Lvl");
                        this.m_lockObjectText.SetLocParam("X", this.m_card.Data.UnlockLevel);
                    }
                }
            }
            m_lockObject.SetActive(true);
        }

        /// <summary>
        /// Each visual must implement the whole card lifecycle: setup, model and team, highlight,
        /// selection and closing signals, the disabled look, tooltips, and pause.
        /// </summary>
        public abstract void Init();
        public abstract void SetTeam(God god);
        public abstract void SetModel(GameObject model, Vector3 offset);
        public abstract Transform GetHighlightTransform();
        public abstract void SignalAvailability(bool availability);
        public abstract void SignalHighlighted(bool isHighlighted);
        public abstract void SignalSelected(bool isSelected);
        public abstract void SignalClosing();
        public abstract void ToggleDisabledAppearance(bool disabled);
        public abstract void ShowTooltip();
        public abstract void DestroyToolTip();
        public abstract void GamePaused();
        protected abstract void _updateCardData();
    }
}
