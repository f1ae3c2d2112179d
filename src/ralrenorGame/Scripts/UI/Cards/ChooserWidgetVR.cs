/*
 * Drives the card chooser panel in VR: it puts the hand's cards on the slots of a fixed layout,
 * sizes a background, frame and collider around them, and places the panel in the world.
 * UpdateActiveLayout must have chosen m_activeWidgetLayout before opening, where
 * _setupChooserPanel positions the cards and fills m_sizeX/m_sizeY and m_centerX/m_centerY that
 * all placement code reads. Placement takes one of three paths: in front of the camera in gaze
 * mode, on a helper object on the off hand in wrist mode, or beside a parent prepare widget for
 * the mercenary widget, using that parent's getters. Opening and closing end without animation,
 * and closing hides the swap button and tooltip and shows the info messages that opening hid.
 */
using System;
using System.Linq;
using UnityEngine;
using RALRENOR.AI;

namespace RALRENOR
{
    public class ChooserWidgetVR : ChooserWidget
    {
        /// <summary>
        /// Each layout holds slot transforms; a layout is matched to the hand by its primary and
        /// secondary slot counts, with the Prepare set used only in the Prepare game state.
        /// </summary>
        [Header("Layouts")]
        public MenuLayout[] PrepareWidgetLayouts;
        public MenuLayout[] WarWidgetLayouts;
        /// <summary>
        /// Distance ahead of the camera for gaze placement, and also how far the light source sits
        /// along the widget's forward direction.
        /// </summary>
        public float TransitionEndOffset;

        /// <summary>
        /// MinTableOffset is both the length of the downward raycast and the height kept above
        /// whatever it hits.
        /// </summary>
        [Header("Positioning")]
        public float MinTableOffset;
        public float MinWorldHeight;
        public float MaxWorldHeight;
        /// <summary>
        /// Uniform scale applied in gaze mode; the wrist path resets the widget's own scale to one
        /// and scales the helper instead.
        /// </summary>
        public float ScaleFactor;
        public Vector3 VisualOffset;
        /// <summary>
        /// Added to the span between the outermost slot positions to get the background size.
        /// </summary>
        public Vector2 BackgroundPadding;
        public float BackgroundYOffset;
        public GameObject BackgroundFrame;
        public GameObject TooltipCanvas;
        public WidgetTooltipInfo Tooltip;

        [Header("Info Button Toggle")] 
        public GameObject InfoButtonParent;
        public GameObject InfoButtonEnabled;
        public GameObject InfoButtonDisabled;

        /// <summary>
        /// The helper is instantiated per pointer mode on a controller anchor, and WristScale,
        /// WristOffset and WristRotation are applied to it as local values.
        /// </summary>
        [Header("Wrist Widget Testing")] 
        public GameObject WristWidgetHelper;
        public Vector3 WristScale;
        public Vector3 WristRotation;
        public Vector3 WristOffset;

        // opening and closing behavior
        private Vector3 m_transitionEndPosition;
        private Vector3 m_transitionDirection;
        private float m_transitionTimer;

        // layout
        private float m_sizeX;
        /// <summary>
        /// Set by _setupChooserPanel and zero until it first runs; read by _centerWidget,
        /// _positionMercWidget and the public getters.
        /// </summary>
        private float m_sizeY;
        private float m_centerX;
        private float m_centerY;
        private GameObject m_backgroundFrame;

        /// <summary>
        /// Chosen by UpdateActiveLayout; _setupChooserPanel dereferences it without a null check.
        /// </summary>
        protected MenuLayout m_activeWidgetLayout;
        
        // for testing
        private MercenaryWidget m_unitSwapTesting;
        private GameObject m_wristWidgetHelper;
        private Transform m_wristParent;
        private GameObject m_wristMode;
        private ControllerSetup.PointerMode m_lastPointerMode;

        /// <summary>
        /// While the widget is in any state other than Open, every primary and secondary card still
        /// receives InactiveUpdateVR with the frame's delta time; once Open, only the base update
        /// runs.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (m_currentState != State.Open)
            {
                float deltaTime = Time.deltaTime;

                if (PrimaryCards != null)
                {
                    for (int i = 0; i < PrimaryCards.Count; i++)
                    {
                        PrimaryCards[i].InactiveUpdateVR(deltaTime);
                    }
                }

                if (SecondaryCards != null)
                {
                    for (int i = 0; i < SecondaryCards.Count; i++)
                    {
                        SecondaryCards[i].InactiveUpdateVR(deltaTime);
                    }
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The frame is cached here, and SetDataProvider, _setVisibility and _setupChooserPanel
            // all use the cached field, so they depend on Awake having already run.
            m_backgroundFrame = BackgroundFrame;
        }

        /// <summary>
        /// Only a Player provider that has a god tints the frame; the color is the primary team
        /// color for the god's seat number, or black when no game manager instance exists.
        /// </summary>
        public override void SetDataProvider(IChooserWidgetProvider provider)
        {
            base.SetDataProvider(provider);

            //set the color of the frame for each god
            if (m_dataProvider is Player)
            {
                God fetchedGod = ((Player)m_dataProvider).GetGod();
                if (fetchedGod)
                {
                    Color playerColor = Net.GameManager.Instance != null ? Net.GameManager.Instance.PlayerDataList.GetColorByIndex(fetchedGod.SeatNumber, TeamColors.ColorType.Primary) : Color.black;
                    SpriteRenderer renderer = m_backgroundFrame.GetComponent<SpriteRenderer>();
                    if (renderer)
                    {
                        renderer.color = playerColor;
                    }
                }
            }
        }

        // handle finishing state transitions
        protected override void _updateStateOpening()
        {
            // Opening and closing have no animation here; any update in these states jumps
            // straight to the end state.
            _goToState(State.Open);
        }

        protected override void _updateStateClosing()
        {
            _goToState(State.Closed);
        }

        /// <summary>
        /// The light is pushed TransitionEndOffset along the widget's forward direction and rotated
        /// to look back against it, toward the widget.
        /// </summary>
        protected override void _positionLightSource()
        {
            if (LightSource != null)
            {
                var ls = LightSource.transform;
                ls.localPosition = transform.forward * TransitionEndOffset;
                ls.localRotation = Quaternion.LookRotation(-transform.forward);
            }
        }

        /// <summary>
        /// Tooltip and the GameManager instance are dereferenced without checks, so both must exist
        /// whenever the widget closes.
        /// </summary>
        protected override void _enterStateClosing()
        {
            //remove the back button
            if (UnitSwapButton)
            {
                UnitSwapButton.gameObject.SetActive(false);
            }

            
            Tooltip.gameObject.SetActive(false);
            
            //enable the visibility of the GameManager's info message display
            Net.GameManager.Instance.InfoMessageDisplay.ToggleVisibility(true);

            base._enterStateClosing();
        }

        /// <summary>
        /// The panel is laid out before anything is positioned, because the gaze, wrist and
        /// mercenary placements all read the size and center that _setupChooserPanel computes.
        /// </summary>
        protected override void _enterStateOpening()
        {
            base._enterStateOpening();

            _setupChooserPanel();
            _setVisibility(true);

            // configure the swap button
            if (ChooserWidget2D.AllowSwap && UnitSwapButton && m_currentGameState == GameState.Prepare)
            {
                UnitSwapButton.gameObject.SetActive(true);
                _setSwapButtonText();
            }

            //disable the visibility of the GameManager's info message display
            Net.GameManager.Instance.InfoMessageDisplay.ToggleVisibility(false);

            // The mercenary widget is placed relative to its parent; every other chooser is placed
            // either in front of the camera or on a wrist.
            if (!IsMercenaryWidget)
            {
                ControllerSetup controllerSetup = Player.LocalPlayer.GetPlayerControllerSetup();
                
                // Gaze placement applies when wrist attachment is turned off in the comfort
                // settings or the pointer is in gaze mode; with wrist attachment on and no
                // controller setup, the wrist path runs but does nothing.
                bool isGazeAttach = !PlayerProfile.CurrentPlayer.ComfortSettings.AttachWristWidget;
                
                if (isGazeAttach || (controllerSetup != null && controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze))
                {
                    // The widget is detached before the helper is destroyed, since destroying a
                    // parent object also destroys its children.
                    if (m_wristWidgetHelper)
                    {
                        transform.SetParent(null);
                        Destroy(m_wristWidgetHelper);
                    }

                    // The wrist path leaves a local scale of one under the helper, so the gaze
                    // scale must be applied again here.
                    transform.localScale = new Vector3(ScaleFactor, ScaleFactor, ScaleFactor);

                    // Without the reposition flag the widget keeps its last world position and is
                    // neither moved nor recentred.
                    if (m_repositionWidget)
                    {
                        _calculateOpenTransition();
                        // Runs after the camera-based placement, so the half-height drop is
                        // applied to the new position.
                        _centerWidget();
                    }
                }
                else
                {
                    _setupWidgetForWrist(controllerSetup);
                }
                

                // The info button's two visuals reflect the stored expanded-tooltips setting each
                // time the widget opens.
                var enabled = LocalSettings.HUDData.expanded_tooltips;
                
                InfoButtonEnabled.SetActive(enabled);
                InfoButtonDisabled.SetActive(!enabled);
            }
            else
            {
                _positionMercWidget();
            }

            _goToState(State.Open);
        }

        /// <summary>
        /// Places the widget beside its parent prepare widget, in the parent's local space.
        /// Example: prepare width 2, own m_sizeX 1 and VisualOffset.x 0.2 give an offset of 1 + 0.5
        /// + 0.2 = 1.7 to the right, and the arrow sits at -(0.5 + 0.1) = -0.6 on the near edge; a
        /// Unit card type negates both, putting the panel on the left.
        /// </summary>
        private void _positionMercWidget()
        {
            
            if (transform.parent)
            {
                // Stays Unknown when there are no primary cards, which keeps the right-hand
                // placement.
                Rules.CardType cardType = Rules.CardType.Unknown;
                
                //this->transform.parent should be the prepare widget.
                //we need the prepare widget's ChooserWidgetVR  to get its widget size and background center positions
                if (transform.parent.GetComponentInParent<ChooserWidgetVR>() is ChooserWidgetVR m_prepareWidgetVR)
                {
                    Vector2 widgetSize = m_prepareWidgetVR.GetWidgetSize();
                    Vector2 widgetBackgroundCenter = m_prepareWidgetVR.GetWidgetBackgroundCenter();
                    
                    //get the card type of the prepare widget's cards
                    if (PrimaryCards != null && PrimaryCards.Count > 0)
                    {
                        cardType = PrimaryCards[0].Data.CardType;
                    }

                    //by default  we expect the mercenary widget to be to the right, inline with the middle of the prepare widget
                    float offsetDir = 1.0f;
                    float arrowDir = -1.0f;
                    
                    //calculate the position based on this widget' size, and m_prepareWidgetVR's size
                    float transitionOffset = (widgetSize.x / 2.0f) + (m_sizeX / 2.0f) + (VisualOffset.x);
                    float arrowOffset = -1.0f * ((m_sizeX / 2.0f) + (VisualOffset.x / 2.0f));
                    
                    //In the case of a unit, it is a LEFT panel, and not  a RIGHT panel. Flip the postion and the arrow
                    if (cardType == Rules.CardType.Unit)
                    {
                        transitionOffset *= -1.0f;
                        arrowOffset *= -1.0f;
                    }
                    
                    // Subtracting this widget's own background center Y lines its background
                    // center up with the prepare widget's background center.
                    m_transitionEndPosition = new Vector3(transitionOffset, widgetBackgroundCenter.y - m_centerY, 0.0f);
                    transform.localPosition = m_transitionEndPosition;
                    
                    //adjust the position of the arrow, so it stays centered above the text
                    SwapArrow.transform.localPosition = new Vector3(arrowOffset, m_sizeY / 2.0f, 0.0f);
                }

                if (WidgetTitle != null && WidgetTitleText != null)
                {
                    // The title sits one full panel height above the widget origin, plus the extra
                    // offset.
                    WidgetTitle.transform.localPosition = new Vector3(0.0f, m_sizeY, 0.0f) + WidgetTitleExtraOffset;
                }

                transform.forward = transform.parent.forward;
                // Zero local rotation means the final orientation always matches the parent,
                // whatever the previous line set.
                transform.localEulerAngles = Vector3.zero;
            }
        }
        
        /// <summary>
        /// Attaches the widget to a helper on the hand that is not pointing: the left anchor when
        /// the pointer is the right hand, the right anchor otherwise. The helper is reused while
        /// the pointer mode is unchanged; on a change a new one is created and the old one is
        /// destroyed only after the widget has been moved onto the new one, so the widget is not
        /// destroyed along with it.
        /// </summary>
        private void _setupWidgetForWrist(ControllerSetup controllerSetup)
        {
            if (controllerSetup)
            {
               
                var oldHelper = m_wristWidgetHelper;

                if (m_wristWidgetHelper != null && m_lastPointerMode != controllerSetup.pointerMode)
                {
                    m_wristWidgetHelper = null;
                }

                if (m_wristWidgetHelper == null)
                {
                    if (controllerSetup.pointerMode == ControllerSetup.PointerMode.RightHand)
                    {
                        m_wristWidgetHelper = Instantiate(WristWidgetHelper,
                            controllerSetup.LeftPointerAnchor.transform);
                    }
                    else
                    {
                        m_wristWidgetHelper = Instantiate(WristWidgetHelper,
                            controllerSetup.RightPointerAnchor.transform);
                    }
                    
                    m_wristParent = m_wristWidgetHelper.transform.parent;

                    // Passing false for worldPositionStays together with the resets puts the
                    // widget exactly at the helper's origin, so only the helper's wrist scale,
                    // offset and rotation decide where it ends up.
                    transform.SetParent(m_wristWidgetHelper.transform, false);
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                    transform.localScale = Vector3.one;
                    m_wristWidgetHelper.transform.localScale = WristScale;
                    m_wristWidgetHelper.transform.localPosition = WristOffset;
                    m_wristWidgetHelper.transform.localEulerAngles = WristRotation;

                    m_lastPointerMode = controllerSetup.pointerMode;
                    
                    if (oldHelper)
                    {
                        Destroy(oldHelper);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the widget by half its height along its own up axis, so a panel 0.6 tall moves
        /// down 0.3; it relies on m_sizeY from the latest panel setup.
        /// </summary>
        private void _centerWidget()
        {
            Vector2 widgetSize = GetWidgetSize();
            float halfSizeY = -1.0f * (widgetSize.y / 2.0f);
            transform.position += (halfSizeY * transform.up);
        }
        
        // choose the appropriate layout
        public override void UpdateActiveLayout()
        {
            // Picks the first layout whose slot counts equal the card counts exactly; a null card
            // list counts as zero cards.
            int numPrimaryCards = 0;
            int numSecondaryCards = 0;

            if (PrimaryCards != null)
            {
                numPrimaryCards = PrimaryCards.Count;
            }

            if (SecondaryCards != null)
            {
                numSecondaryCards = SecondaryCards.Count;
            }

            // Only the Prepare state uses PrepareWidgetLayouts; every other game state uses
            // WarWidgetLayouts.
            MenuLayout[] layouts = (m_currentGameState == GameState.Prepare) ? PrepareWidgetLayouts : WarWidgetLayouts;
            int numLayouts = layouts.Length;
            m_activeWidgetLayout = null;
            for (int i = 0; i < numLayouts; i++)
            {
                if (numPrimaryCards == layouts[i].PrimarySlots.Length &&
                    numSecondaryCards == layouts[i].SecondarySlots.Length)
                {
                    m_activeWidgetLayout = layouts[i];
                    break;
                }
            }

            // When nothing matches exactly, an error is logged, only layouts with at least as many
            // slots of each kind stay candidates, and each is scored by _slotDiff for
            // AIUtil.GetMinRef. Example: 3 primary and 1 secondary card against layouts (4,1) and
            // (3,3) score 1 and 4.
            if (m_activeWidgetLayout == null)
            {
                Debug.LogError($"no chooser widget for {numPrimaryCards}, {numSecondaryCards} in {m_currentGameState}");
                var cand = layouts.Where((MenuLayout l) => numPrimaryCards <= l.PrimarySlots.Length && numSecondaryCards <= l.SecondarySlots.Length);
                m_activeWidgetLayout = AIUtil.GetMinRef(cand.ToList(),
                    l => _slotDiff(l, numPrimaryCards, numSecondaryCards));
            }
        }

        /// <summary>
        /// Sum of squared slot surpluses, so one large gap outweighs several small ones: surpluses
        /// (2,0) score 4 while (1,1) score 2.
        /// </summary>
        protected float _slotDiff(MenuLayout l, int numPrimaryCards, int numSecondaryCards)
        {
            var pd = l.PrimarySlots.Length - numPrimaryCards;
            var sd = l.SecondarySlots.Length - numSecondaryCards;
            return pd * pd + sd * sd;
        }

        /// <summary>
        /// The layout depends only on card counts, so unit/spell mode uses the same selection.
        /// </summary>
        protected override void _setLayoutUnitsAndSpells()
        {
            UpdateActiveLayout();
        }

        // visibility handling
        protected override void _setVisibility(bool visibility)
        {
            base._setVisibility(visibility);

            // The frame is a separate object from the background, so it needs its own toggle.
            m_backgroundFrame.SetActive(visibility);
            
            if (InfoButtonParent)
            {
                InfoButtonParent.SetActive(visibility);
            }
        }
        
        // Mercenary widget stuff
        protected override void _openMercWidgetForCard(ChooserWidgetElement card)
        {
            // The open mercenary widget is closed first so that it reopens and is laid out again
            // for the new card.
            m_mercenaryWidget.Widget.Close();
            OpenMercWidget(card);
        }

        public override void FinishHandUpdate()
        {
            base.FinishHandUpdate();
            // The widget stays hidden after a hand update until it is opened again.
            _setVisibility(false);
        }

        public override void SignalRoundOver()
        {
            base.SignalRoundOver();
            // Each phase signal closes the widget and rebuilds the hand, so the next phase does
            // not start with the previous phase's cards or layout.
            Close();
            UpdateHand();
        }

        public override void SignalPrepareForWar()
        {
            base.SignalPrepareForWar();
            Close();
            UpdateHand();
        }

        public override void SignalWar()
        {
            base.SignalWar();
            Close();
            UpdateHand();
        }

        public override void SelectCardInSlot(int index)
        {
        }
        
        /// <summary>
        /// Puts the widget TransitionEndOffset along the camera's view direction, then fixes its
        /// height. If a downward ray of length MinTableOffset hits layer 12, the widget sits
        /// MinTableOffset above the hit; otherwise its height is clamped to the world range.
        /// Example: height 0.8 with a hit at 0.75 and offset 0.1 becomes 0.85; with no hit and a
        /// range of 1 to 2 it becomes 1.
        /// </summary>
        private void _calculateOpenTransition()
        {
            if (!m_repositionWidget)
            {
                return;
            }
            
            Vector3 cameraPosition = Camera.main.transform.position;
            Vector3 cameraForward = Camera.main.transform.forward;

            // the widget ends up along the cameras forward vector (not adjusted vertically)
            m_transitionEndPosition = cameraPosition + (cameraForward * TransitionEndOffset);

            if (Physics.Raycast(m_transitionEndPosition, Vector3.down, out RaycastHit hitInfo_, MinTableOffset, 1 << 12))
            {
                m_transitionEndPosition.y = hitInfo_.point.y + MinTableOffset;
            }
            else
            {
                float yPos = Math.Max(m_transitionEndPosition.y, MinWorldHeight);
                m_transitionEndPosition.y = Math.Min(yPos, MaxWorldHeight);
            }

            // rotate the widget to face the player
            transform.position = m_transitionEndPosition;
            // Forward is aimed at the camera from the final, height-adjusted position.
            transform.forward = (Camera.main.transform.position - transform.position).normalized;
        }

        /// <summary>
        /// Moves each card to its slot, tracks the minimum and maximum slot X and Y, and sizes the
        /// collider, background and frame to that box plus padding. Cards beyond the layout's slot
        /// count keep their old positions. Example: slots spanning x -0.5..0.5 and y 0..0.3 with
        /// padding (0.2, 0.2) give a size of 1.2 by 0.5 and a center of (0, 0.15 +
        /// BackgroundYOffset).
        /// </summary>
        private void _setupChooserPanel()
        {
            float minPositionX = float.MaxValue;
            float maxPositionX = float.MinValue;
            float minPositionY = float.MaxValue;
            float maxPositionY = float.MinValue;

            // reset the positions and figure out what our bounds should be
            if (PrimaryCards != null)
            {
                try
                {
                    int numCards = Math.Min(PrimaryCards.Count, m_activeWidgetLayout.PrimarySlots.Length);
                    for (int i = 0; i < numCards; i++)
                    {
                        Vector3 position = m_activeWidgetLayout.PrimarySlots[i].position;
                        PrimaryCards[i].transform.localPosition = position;

                        minPositionX = Mathf.Min(position.x, minPositionX);
                        maxPositionX = Mathf.Max(position.x, maxPositionX);
                        minPositionY = Mathf.Min(position.y, minPositionY);
                        maxPositionY = Mathf.Max(position.y, maxPositionY);
                    }

                }
                catch (Exception e)
                {
                    // The exception is written to the console and rethrown, so a failing layout
                    // still aborts the opening.
                    Console.WriteLine(e);
                    throw;
                }
            }

            if (SecondaryCards != null)
            {
                int numCards = Math.Min(SecondaryCards.Count, m_activeWidgetLayout.SecondarySlots.Length);
                for (int i = 0; i < numCards; i++)
                {
                    Vector3 position = m_activeWidgetLayout.SecondarySlots[i].position;
                    SecondaryCards[i].transform.localPosition = position;

                    minPositionX = Mathf.Min(position.x, minPositionX);
                    maxPositionX = Mathf.Max(position.x, maxPositionX);
                    minPositionY = Mathf.Min(position.y, minPositionY);
                    maxPositionY = Mathf.Max(position.y, maxPositionY);
                }
            }

            Transform backgroundTransform = m_background.transform;
            Transform backgroundFrameTransform = m_backgroundFrame.transform;
            var backgroundSpriteRenderer = m_background.GetComponent<SpriteRenderer>();
            var backgroundFrameSpriteRenderer = m_backgroundFrame.GetComponent<SpriteRenderer>();

            // update the background and collider size to encompass all the positions
            m_sizeX = maxPositionX - minPositionX + BackgroundPadding.x;
            m_sizeY = maxPositionY - minPositionY + BackgroundPadding.y;

            // The collider has zero depth and matches the sprite size in X and Y.
            Background.GetComponent<BoxCollider>().size = new Vector3(m_sizeX, m_sizeY, 0.0f);
            backgroundSpriteRenderer.size = new Vector2(m_sizeX, m_sizeY);
            backgroundFrameSpriteRenderer.size = new Vector2(m_sizeX, m_sizeY);

            // and reposition the background to be centered on the positions
            m_centerX = (minPositionX + maxPositionX) * 0.5f;
            // BackgroundYOffset shifts only the vertical center, and the shifted value is also
            // what a mercenary widget aligns to.
            m_centerY = (minPositionY + maxPositionY) * 0.5f + BackgroundYOffset;
            backgroundTransform.localPosition = new Vector3(m_centerX, m_centerY, backgroundTransform.localPosition.z);
            // The frame uses the background's z, so both sit at the same depth.
            backgroundFrameTransform.localPosition =
                new Vector3(m_centerX, m_centerY, backgroundTransform.localPosition.z);
        }

        /// <summary>
        /// Read by a mercenary widget to place itself beside this one; the result is zero before
        /// the first panel setup.
        /// </summary>
        public Vector2 GetWidgetSize()
        {
            return new Vector2(m_sizeX, m_sizeY);
        }

        public Vector2 GetWidgetBackgroundCenter()
        {
            return new Vector2(m_centerX, m_centerY);
        }

        protected override void _setupUndoSwapButton(CardSwap swap)
        {
            // The undo button is created without a parent and handed to the swap object, which
            // then shows it.
            GameObject undoButton = Instantiate(UndoSwapButtonPrefab);
            swap.SetUndoSwapButton(undoButton);
            swap.ShowUndoButton();
        }

        /// <summary>
        /// Entering swap mode shows the hand as units and spells; leaving it hides the undo
        /// buttons, restores the normal hand and closes an open mercenary widget. Open runs in both
        /// cases, before InSwapMode changes, so the button text set during opening reflects the old
        /// mode, which is why the text is set again at the end.
        /// </summary>
        public override void SwitchSwapMode(bool toSwapMode)
        {
            if (toSwapMode)
            {
                // switch hand to unit/spell mode
                SetHandToUnitsAndSpells();
            }
            else
            {
                // hide undo buttons
                _hideUndoSwapButtons();

                // update hand to reset to normal globes (was in unit/spell mode for cycling)
                UpdateHand();

                // close merc widget if it's open (could end up in the wrong position if we view merc,
                // then toggle swap mode, then open + close once which leaves it at the merc widget position)
                if (!m_mercenaryWidget.Widget.IsClosed())
                {
                    m_mercenaryWidget.Widget.Close();
                }
            }

            // toggle open, which will update visibility of lights
            Open(Vector3.zero);
            InSwapMode = toSwapMode;
            Tooltip.gameObject.SetActive(false);
            _setSwapButtonText();
        }

        private void _setSwapButtonText()
        {
            if (InSwapMode)
            {
                UnitSwapButtonText.SetLocTerm("MNU_Back");
            }
            else
            {
                UnitSwapButtonText.SetLocTerm("MNU_SwapTroops");
            }
        }

        public override void SwapSelectedCards(Rules.CardType cardType, int playerIndex, int reserveIndex, CardList otherDeck)
        {
            base.SwapSelectedCards(cardType, playerIndex, reserveIndex, otherDeck);
            // hide any open tooltips
            Tooltip.gameObject.SetActive(false);
        }

        /// <summary>
        /// Flips the stored expanded-tooltips setting and swaps the two button visuals; turning it
        /// off hides the tooltip, and turning it on shows the selected card's tooltip when a card
        /// is selected.
        /// </summary>
        public void ToggleInfoButton()
        {
            var enabled = !LocalSettings.HUDData.expanded_tooltips;
            LocalSettings.HUDData.expanded_tooltips = enabled;
            
            InfoButtonEnabled.SetActive(enabled);
            InfoButtonDisabled.SetActive(!enabled);

            if (!enabled)
            {
                Tooltip.gameObject.SetActive(false);
            }
            else if (m_selectedCard)
            {
                m_selectedCard.Visuals.ShowTooltip();
            }
        }

        /// <summary>
        /// The helper lives under a controller anchor rather than under this widget, so it has to
        /// be destroyed explicitly here or it would outlive the widget.
        /// </summary>
        public void OnDestroy()
        {
            if (m_wristWidgetHelper)
            {
                Destroy(m_wristWidgetHelper);
            }
        }
    }
}
