/*
 * Lays out the player's hand in a 2D chooser and manages the mana tracker, the unit swap button,
 * the expanded-tooltip toggle and a mercenary widget used for card swaps. Opening picks one of two
 * slot layouts based on game state and swap mode, places cards into the layout's slots and fills
 * unused slots with caps. Opening and closing run through animator triggers. When the close
 * animation ends, OnAnimEvent moves the widget to Closed and destroys the caps. It then runs a
 * one-shot reopen action, which SignalWar, SwitchSwapMode or another widget (through
 * SetReopenAction) may have stored, and releases the spawn lock. The mana display is refreshed
 * every frame from the data provider.
 */
using System;
using System.Collections.Generic;
using TMPro;
using RALRENOR.GameStates;
using RALRENOR.Net;
using UnityEngine;
using UnityEngine.UI;



namespace RALRENOR
{
    public class ChooserWidget2D : ChooserWidget
    {
        [Header("Chooser Widget 2D")]
        public GameObject MPTracker;
        public GameObject InfoButton;
        public Vector3 TransformScale;
        public GameObject EmptySlotCapPrefab;
        public float SwapWidgetYOffset;

        [Header("Widget Layouts")]
        public ChooserWidgetLayout2D PrepareForWarLayout;
        public ChooserWidgetLayout2D WarLayout;

        /// <summary>
        /// Found in Awake from MPTracker's children and left null when no MPTracker is assigned.
        /// </summary>
        [NonSerialized]
        private TMP_Text m_magicText;
        private Image m_magicDial;

        /// <summary>
        /// Last whole mana value shown; the text is rewritten only when this integer changes.
        /// </summary>
        [NonSerialized]
        private int m_currentMagicPoints;

        [NonSerialized]
        private ChooserWidgetLayout2D m_activeLayout;

        /// <summary>
        /// One-shot callback run after the close animation finishes, then cleared; it lets a close
        /// be followed by a reopen in a new configuration.
        /// </summary>
        [NonSerialized]
        private System.Action m_reopenAction;

        [NonSerialized]
        private Animator m_animator;

        [NonSerialized]
        private TMP_Text m_swapButtonText;
        [NonSerialized]
        private Image m_swapButtonImage;
        public Sprite SwapButtonBlank;
        public Sprite SwapButtonBlue;
        public Sprite SwapButtonRed;
        /// <summary>
        /// Set when war begins and cleared once the post-close reopen action has run; reported
        /// through IsSpawnLocked.
        /// </summary>
        [NonSerialized]
        private bool m_lockSpawning = false;
        /// <summary>
        /// Caps spawned for empty layout slots. They are owned here and destroyed before each
        /// normal open and when the close animation ends.
        /// </summary>
        List<GameObject> m_slotCaps = new List<GameObject>();

        protected override void Awake()
        {
            base.Awake();
            // Starts hidden until the widget is opened.
            _setVisibility(false);

            if (MPTracker)
            {
                m_magicText = MPTracker.GetComponentInChildren<TextMeshProUGUI>();
                // The first Image found in MPTracker's hierarchy is used as the fractional mana
                // dial.
                m_magicDial = MPTracker.GetComponentInChildren<Image>();
            }

            m_animator = GetComponent<Animator>();

            if (UnitSwapButton)
            {
                UnitSwapButton.GetComponent<Button>().onClick.AddListener(SwapModeButtonPressed);
                m_swapButtonText = UnitSwapButton.GetComponentInChildren<TMP_Text>();
                m_swapButtonImage = UnitSwapButton.GetComponent<Image>();
                _setColoredSwapButton();

            }
            if (InfoButton)
            {
                InfoButton.GetComponent<Toggle>().onValueChanged.AddListener(_toggleExpandedTooltipInfo);
            }
        }

        private void _setColoredSwapButton()
        {
            // Seat 1 gets the blue sprite; any other seat, or no god at all, gets red.
            if (Player.LocalPlayer.God && Player.LocalPlayer.God.SeatNumber == 1)
            {
                m_swapButtonImage.sprite = SwapButtonBlue;
            }
            else
            {
                m_swapButtonImage.sprite = SwapButtonRed;
            }
        }

        protected override void _enterStateOpening()
        {
            // Closing completion does not come back through this trigger; it arrives through
            // OnAnimEvent.
            m_animator.SetTrigger("Open");

            if (IsMercenaryWidget)
            {
                _openMercWidget();
            }
            else
            {
                _openWidgetNormal();
            }

            _setVisibility(true);
        }

        private void _openMercWidget()
        {
            // Mercenary elements are not placed on layout slots; they are reparented and centred
            // vertically on their highlight pivot.
            if (PrimaryCards != null)
            {
                _setupMercWidgetElements(PrimaryCards);
            }
            if (SecondaryCards != null)
            {
                _setupMercWidgetElements(SecondaryCards);
            }
        }
        private void _setupMercWidgetElements(List<ChooserWidgetElement> elements)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                var rectTransform = elements[i].gameObject.EnsureComponent<RectTransform>();
                RectTransform highlightRect = (RectTransform)elements[i].Visuals.GetHighlightTransform();
                var pivot = highlightRect.pivot;
                pivot.y = 0.5f;
                highlightRect.pivot = pivot;
                elements[i].transform.SetParent(WidgetCardContainer, false);
                ((ChooserWidgetElementVisuals2D)elements[i].Visuals).SetSwapBorderVisible(true);
            }
        }

        /// <summary>
        /// Requires m_activeLayout to be set beforehand by UpdateActiveLayout or
        /// _setLayoutUnitsAndSpells.
        /// </summary>
        private void _openWidgetNormal()
        {
            if (m_activeLayout.CustomBackground != null)
            {
                Background.GetComponent<Image>().sprite = m_activeLayout.CustomBackground;
            }

            if (m_activeLayout.ManaPosition != null && MPTracker)
            {
                // The layout anchor's local position is reused as the tracker's anchored position.
                var pos = m_activeLayout.ManaPosition.localPosition;
                MPTracker.GetComponent<RectTransform>().anchoredPosition = pos;
            }

            if (m_activeLayout.InfoTogglePosition != null && InfoButton)
            {
                var pos = m_activeLayout.InfoTogglePosition.localPosition;
                InfoButton.GetComponent<RectTransform>().anchoredPosition = pos;
            }

            // Old caps go first so repeated opens do not stack caps on the same slots.
            _destroyUnitCaps();
            _setupWidgetElements(PrimaryCards, m_activeLayout.PrimarySlots);
            _setupWidgetElements(SecondaryCards, m_activeLayout.SecondarySlots);


            // The swap button is only offered during Prepare and only when the match allows swaps.
            if (UnitSwapButton && m_currentGameState == GameState.Prepare && AllowSwap)
            {
                _toggleSwapButtonVisibility(visibility: true);
            }
        }

        //Place unit cards in the widget. All card transforms get updated, and empty slots get a cap.
        private void _setupWidgetElements(List<ChooserWidgetElement> elements, Transform[] layoutSlots)
        {
            if (elements == null) return;

            // 1) Reparent and move real elements
            int cardCount = Math.Min(elements.Count, layoutSlots.Length);
            for (int cardIndex = 0; cardIndex < cardCount; cardIndex++)
            {
                Vector3 pos = layoutSlots[cardIndex].localPosition;
                var rect = elements[cardIndex].gameObject.EnsureComponent<RectTransform>();
                elements[cardIndex].transform.SetParent(WidgetCardContainer, false);
                rect.anchoredPosition3D = pos;
            }

            // 2) Spawn caps only if we have empty slots
            for (int slotIndex = cardCount; slotIndex < layoutSlots.Length; slotIndex++)
            {
                Vector3 pos = layoutSlots[slotIndex].localPosition;
                var capObj = UnityEngine.Object.Instantiate(EmptySlotCapPrefab, parent: WidgetCardContainer);
                var rect = capObj.EnsureComponent<RectTransform>();
                rect.anchoredPosition3D = pos;
                m_slotCaps.Add(capObj);
            }
        }

        //Destroys all empty slot caps.
        private void _destroyUnitCaps()
        {
            // Unity defers Destroy to the end of the frame, but the list is cleared immediately so
            // the references are dropped.
            for (int capIndex = 0; capIndex < m_slotCaps.Count; capIndex++)
            {
                UnityEngine.Object.Destroy(m_slotCaps[capIndex]);
            }

            m_slotCaps.Clear();
        }

        protected override void _enterStateClosing()
        {
            base._enterStateClosing();
            m_animator.SetTrigger("Close");
        }

        public override void UpdateActiveLayout()
        {
            ChooserWidgetLayout2D layout = _findLayout();

            m_activeLayout = layout;
        }

        private ChooserWidgetLayout2D _findLayout()
        {
            // The prepare layout is used only outside swap mode and never for the mercenary
            // widget; every other case uses the war layout.
            if (m_currentGameState == GameState.Prepare && !InSwapMode && !IsMercenaryWidget)
            {
                return PrepareForWarLayout;
            }

            return WarLayout;
        }


        protected override void _setLayoutUnitsAndSpells()
        {
            // Forces the war layout regardless of game state.
            m_activeLayout = WarLayout;
        }

        protected override void Update()
        {
            base.Update();
            if (m_dataProvider != null)
            {
                // Polled every frame so the dial follows fractional mana regeneration.
                _setMagicAmount(m_dataProvider.GetAvailableMagic());
            }
        }

        public override void ClearHandNormal()
        {
            base.ClearHandNormal();
            _setVisibility(false);
        }

        protected override void _setVisibility(bool visibility)
        {
            base._setVisibility(visibility);
            if (MPTracker)
            {
                MPTracker.SetActive(visibility);
            }

            if (InfoButton)
            {
                InfoButton.SetActive(visibility);
                // The toggle is re-synced from the stored setting each time visibility changes.
                InfoButton.GetComponent<Toggle>().isOn = RALRENOR.LocalSettings.HUDData.expanded_tooltips;
            }


            if (UnitSwapButton)
            {
                // Hiding always applies, but showing happens only when swaps are allowed.
                if(AllowSwap || !visibility)
                {
                    _toggleSwapButtonVisibility(visibility);
                }
            }
        }


        /// <summary>
        /// Read from the active room's match settings on every access.
        /// </summary>
        public static bool AllowSwap => ActiveRoomState.Instance.MatchSettings.AllowSwap;


        /// <summary>
        /// Allow player to play units after hand update completed.
        /// </summary>
        public override void FinishHandUpdate()
        {
            base.FinishHandUpdate();
            _showCardSelected();
        }

        public override void SignalRoundOver()
        {
            base.SignalRoundOver();
            Close();
        }

        public override void SignalPrepareForWar()
        {
            base.SignalPrepareForWar();
            UpdateHand();
            // Clears any swap-mode look: the text is hidden and the sprite goes back to the seat
            // colour.
            m_swapButtonText.gameObject.SetActive(false);
            _setColoredSwapButton();
            Open(Vector3.zero);
        }

        public override void SignalWar()
        {
            base.SignalWar();
            if (m_mercenaryWidget != null && !m_mercenaryWidget.Widget.IsClosedOrClosing())
            {
                m_mercenaryWidget.Widget.Close();
            }

            Close();
            // Spawning stays locked until the close animation completes and the reopen action
            // runs.
            m_lockSpawning = true;
            InSwapMode = false;
            // After closing, the hand is refreshed and reopened with the swap button hidden.
            m_reopenAction = _reopenHandUpdate;
        }

        public override void SelectCardInSlot(int slotNumber)
        {
            // The slot number is checked against the secondary slot count of the active layout.
            _selectCardGivenLayoutSize(slotNumber, m_activeLayout.SecondarySlots.Length);
        }

        public override void SwitchSwapMode(bool toSwapMode)
        {
            Close();
            InSwapMode = toSwapMode;
            // The reopen action reads InSwapMode after the close finishes, so the flag must be set
            // before then.
            m_reopenAction = _reopenToMercWidget;
        }

        /// <summary>
        /// Update mana display.
        /// </summary>
        private void _setMagicAmount(float magicPoints)
        {
            if (!MPTracker)
            {
                return;
            }

            // The cast truncates. Example: 3.4 gives text "3" and a dial of 0.4. Exactly 3.0 gives
            // a full dial rather than an empty one, while 0.0 gives an empty dial.
            int newMagicPoints = (int)magicPoints;

            if (newMagicPoints != m_currentMagicPoints)
            {
                m_currentMagicPoints = newMagicPoints;
                m_magicText.text = string.Format("{0}", m_currentMagicPoints);
            }

            float newDialFill = magicPoints - newMagicPoints;
            if (newDialFill == 0 && newMagicPoints > 0)
            {
                m_magicDial.fillAmount = 1f;
            }
            else
            {
                m_magicDial.fillAmount = newDialFill;
            }
        }

        public void OnAnimEvent(ChooserWidget2DAnimBehaviour.AnimEvent animEvent, bool OnExit)
        {
            switch (animEvent)
            {
                case ChooserWidget2DAnimBehaviour.AnimEvent.WidgetClosed:
                    // Acts only when the closed-animation state is exited, not when it is entered.
                    if (OnExit)
                    {
                        _widgetClosedAnimDone();
                    }
                    break;
            }
        }
        private void _reopenHandUpdate()
        {
            UpdateHand();
            Open(Vector3.zero);

            if (UnitSwapButton)
            {
                _toggleSwapButtonVisibility(visibility: false);
            }
        }

        private void _reopenToMercWidget()
        {
            if (InSwapMode)
            {
                // In swap mode the hand shows units and spells, with the blank sprite and its
                // label.
                SetHandToUnitsAndSpells();
                m_swapButtonText.gameObject.SetActive(true);
                m_swapButtonImage.sprite = SwapButtonBlank;
            }
            else
            {
                UpdateHand();
                // Leaving swap mode also closes the mercenary widget if it is still open.
                if (!m_mercenaryWidget.Widget.IsClosed())
                {
                    m_mercenaryWidget.Widget.Close();
                }
                m_swapButtonText.gameObject.SetActive(false);
                _setColoredSwapButton();
            }

            Open(Vector3.zero);
        }

        private void _widgetClosedAnimDone()
        {
            // Entering Closed hides the widget before the caps are removed. The reopen action's
            // Open then builds fresh caps.
            _goToState(State.Closed);
            _destroyUnitCaps();

            if (m_reopenAction != null)
            {
                m_reopenAction();
                m_reopenAction = null;
                m_lockSpawning = false;
            }
        }

        public override bool IsSpawnLocked()
        {
            return m_lockSpawning;
        }

        protected override void _enterStateClosed()
        {
            _setVisibility(false);
        }

        public override void CreateMercenaryWidget()
        {
            base.CreateMercenaryWidget();
            // Kept under this widget and hidden until a card asks to swap.
            m_mercenaryWidget.transform.SetParent(transform, false);
            m_mercenaryWidget.Widget.HideWidget();
        }

        protected override void _setupUndoSwapButton(CardSwap swap)
        {
            // SetUndoSwapButton destroys any previous button for this swap. The click passes this
            // button object so UndoCardSwap can identify the swap.
            GameObject newUndoButton = Instantiate(UndoSwapButtonPrefab);
            swap.SetUndoSwapButton(newUndoButton);
            swap.ShowUndoButton();
            newUndoButton.GetComponent<Button>().onClick.AddListener(() => UndoCardSwap(newUndoButton));
            newUndoButton.GetComponentInChildren<TMP_Text>().SetLocTerm("MNU_Undo");
        }

        protected override void _openMercWidgetForCard(ChooserWidgetElement card)
        {
            if (m_mercenaryWidget.Widget.IsClosed())
            {
                OpenMercWidget(card);
            }
            else
            {
                // An open mercenary widget is closed first. It then reopens for the new card
                // through its own reopen action once its close animation ends, which requires it
                // to be a ChooserWidget2D.
                m_mercenaryWidget.Widget.Close();
                ((ChooserWidget2D)m_mercenaryWidget.Widget).SetReopenAction(()=> _reopenMercWidgetNewType(card));
            }
        }

        private void _reopenMercWidgetNewType(ChooserWidgetElement card)
        {
            OpenMercWidget(card);
        }

        public void SetReopenAction(System.Action reopenAction)
        {
            m_reopenAction = reopenAction;
        }

        protected override void _positionSwapWidget(ChooserWidgetElement card)
        {
            // X is matched to the card in world space, while Y is set in local space to
            // SwapWidgetYOffset.
            Vector3 swapWidgetPosition = m_mercenaryWidget.Widget.transform.position;
            swapWidgetPosition.x = card.transform.position.x;
            m_mercenaryWidget.Widget.transform.position = swapWidgetPosition;

            Vector3 swapWidgetLocalPosition = m_mercenaryWidget.Widget.transform.localPosition;
            swapWidgetLocalPosition.y = SwapWidgetYOffset;
            m_mercenaryWidget.Widget.transform.localPosition = swapWidgetLocalPosition;

            // The card's tooltip is removed once the swap widget is placed over it.
            card.Visuals.DestroyToolTip();
        }

        private void _toggleSwapButtonVisibility(bool visibility)
        {
            // Toggles the button's parent, so everything grouped under that parent is shown or
            // hidden with it.
            UnitSwapButton.transform.parent.gameObject.SetActive(visibility);
        }

        protected override bool _guardAgainstSwapInWar()
        {
            // During war, swap mode is left (this closes and reopens the hand) and the swap button
            // is hidden. It returns true so the caller can stop the swap.
            if(GameManager.Instance.GameState == GameManager.State.War)
            {
                if (InSwapMode)
                {
                    SwitchSwapMode(false);
                }
                _toggleSwapButtonVisibility(false);
                return true;
            }

            return false;
        }

        private void _toggleExpandedTooltipInfo(bool value)
        {
            // Persists the choice in the local HUD settings, which _setVisibility reads back.
            RALRENOR.LocalSettings.HUDData.expanded_tooltips = value;
        }

        public ChooserWidgetLayout2D GetActiveLayout()
        {
           return m_activeLayout;
        }
    }
}
