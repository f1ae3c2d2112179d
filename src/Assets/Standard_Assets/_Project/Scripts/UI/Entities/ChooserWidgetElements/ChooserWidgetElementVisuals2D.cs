/*
 * Drives one chooser card as a flat, pointer-driven UI element. Pointer events flag the card as
 * hovered and forward highlight and selection to the card and the widget, and Update turns a long
 * enough hover into a tooltip. Depending on the expanded-tooltips setting, the tooltip is either a
 * name label placed over the card or an info panel placed at a fixed spot from the widget's active
 * layout. Init must run before the card data is applied, because _updateCardData writes into the
 * info bar that Init creates. The Animator parameter hashes are static, so they are computed once
 * for all 2D cards.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RALRENOR
{
    public class ChooserWidgetElementVisuals2D : ChooserWidgetElementVisualsBase, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        /// <summary>
        /// Prefab that Init clones once under this card; the base class's m_infoBar holds the
        /// clone, not this asset.
        /// </summary>
        public ChooserWidgetElementInfoBar2D InfoBar;

        public GameObject SwapBorder;
        public GameObject TooltipNamePrefab;
        public GameObject TooltipInfoPrefab;

        public Image CharacterArt;
        public float TooltipAppearTime;
        public Color DisableSwapColor = Color.gray;

        /// <summary>
        /// Captured in Awake, so ToggleDisabledAppearance(false) can restore the art's authored
        /// tint after it has been greyed out; it stays white when no CharacterArt is assigned.
        /// </summary>
        private Color m_initialCharacterColor = Color.white;

        private GameObject m_spriteObject;
        private bool m_mouseOverVisual;
        /// <summary>
        /// Seconds of hover accumulated while no tooltip exists; it is reset to zero only by
        /// DestroyToolTip, and only when a tooltip is present.
        /// </summary>
        private float m_tooltipTimer;

        /// <summary>
        /// Hashes of the "Highlighted", "Closed" and "Selected" Animator parameters, shared by
        /// every 2D card and filled by the first Init.
        /// </summary>
        static int s_highlightHash;
		static int s_closedHash;
		static int s_selectedHash;
		static bool s_hasCalculatedHashes;

        /// <summary>
        /// The live tooltip instance, parented under the widget rather than under this card; while
        /// it is non-null, Update creates no second one.
        /// </summary>
        private GameObject m_toolTip;

        private void Awake()
        {
            if(CharacterArt) // It's optional to have the character art image
            {
                m_initialCharacterColor = CharacterArt.color;
            }
        }

        private void Update()
        {
            // With TooltipAppearTime = 0.5, the tooltip is created on the first frame where the
            // accumulated hover time exceeds 0.5 s, for example at 0.516 s with 60 fps frames.
            if (m_mouseOverVisual && m_toolTip == null)
            {
                // A selected card in swap mode never gets a tooltip, and its timer is frozen
                // rather than reset.
                if(m_widget.InSwapMode && m_card.IsSelected())
                {
                    return;
                }
                
                m_tooltipTimer += Time.deltaTime;
                if (m_tooltipTimer > TooltipAppearTime)
                    ShowTooltip();
            }
        }
        public override void ShowTooltip()
        {
            // The player's HUD setting picks the detailed info panel over the plain name label.
            if(LocalSettings.HUDData.expanded_tooltips == true)
            {
                _instantiateInfoTooltip();
            }
            else
            {
                _instantiateNameTooltip();
            }
        }
        public override void DestroyToolTip()
        {
            if (m_toolTip != null)
            {
                // Only fires the "Out" trigger. The reference is kept, so while that object still
                // exists, Update will not build a new tooltip.
                var anim = m_toolTip.GetComponent<Animator>();
                anim.SetTrigger("Out");
                m_tooltipTimer = 0f;
            }
        }

        /// <summary>
        /// Clears hover state so that Update does not start a tooltip while paused or straight
        /// after resuming.
        /// </summary>
        public override void GamePaused()
        {
            DestroyToolTip();
            m_mouseOverVisual = false;
            m_card.SignalHighlighted(false);
        }

        private void _instantiateInfoTooltip()
        {
            m_toolTip = Instantiate(TooltipInfoPrefab);
            m_toolTip.GetComponent<WidgetTooltipInfo>().SetupFromCardData(m_card.Data);
            ChooserWidget2D widget = (ChooserWidget2D)Player.LocalPlayer.GetWidget();
            ChooserWidget mercenaryWidget = widget.GetMercenaryWidget();
            Transform parent = widget.transform;
            // Parented under the widget root with local values kept, so the anchored position set
            // below is read in the widget's coordinates; as the last sibling it draws above the
            // other children.
            m_toolTip.transform.SetParent( parent, false);
            m_toolTip.transform.SetAsLastSibling();
            Vector3 position = widget.GetActiveLayout().ExpandedTooltipBasePosition.localPosition;
            // The swap position is used only when the widget is in swap mode and has a mercenary
            // widget that is not closed or closing; otherwise the base position applies.
            if(widget.InSwapMode && mercenaryWidget != null)
            {
                if (mercenaryWidget.IsClosedOrClosing() == false)
                {
                    position = widget.GetActiveLayout().ExpandedTooltipSwapPosition.localPosition;
                }
            }
            
            m_toolTip.GetComponent<RectTransform>().anchoredPosition = position;           
        }
        
        private void _instantiateNameTooltip()
        {
            m_toolTip = Instantiate(TooltipNamePrefab);
            // Parenting to the card first puts the label at the card's local origin, and
            // re-parenting with worldPositionStays = true then keeps it over the card while moving
            // it into the widget's hierarchy.
            m_toolTip.transform.SetParent(transform, false);
            Transform parent = Player.LocalPlayer.GetWidget().transform;
            m_toolTip.transform.SetParent(parent, true);
            m_toolTip.transform.SetAsLastSibling();
            
            var text = m_toolTip.GetComponentInChildren<TMP_Text>();
            // The label shows the card data's localization key translated for the current
            // language.
            text.text = LocalizationManager.GetTranslation(this.Card.Data.LocalizationKey);
        }

        public override void Init()
        {
            // The guard stops a second info bar from being created if Init runs more than once.
            if (m_infoBar == null)
            {
                m_infoBar = Instantiate(InfoBar, transform);
            }

            _calculateHashes();
            m_animator = GetComponent<Animator>();
        }

        public override void SetTeam(God god)
        {
            
        }

        public override void SetModel(GameObject m, Vector3 offset)
        {
        }

        public override Transform GetHighlightTransform()
        {
           return GetComponent<RectTransform>();
        }

        public override void SignalAvailability(bool availability)
        {
           // We don't do anything here because a 2D UI button just needs to turn off input and that is already handled in the availability checking for the widget
        }

        public override void SignalHighlighted(bool isHighlighted)
        {
            // While the card is selected, hover changes are ignored, so the selected animation is
            // not overridden.
            if (m_card.IsSelected())
            {
                return;
            }
			
            m_animator.SetBool(s_highlightHash, isHighlighted);
        }

        public override void SignalSelected(bool isSelected)
        {
            // Highlight is cleared first so the selected state does not combine with a stale
            // hover.
            m_animator.SetBool(s_highlightHash, false);
			m_animator.SetBool(s_selectedHash, isSelected);
            // Moves the card's parent to the end of its sibling list, so the selected card draws
            // above its neighbours.
            gameObject.transform.parent.SetAsLastSibling();
        }

        public override void SignalClosing()
        {
            m_animator.SetTrigger(s_closedHash);
        }

        protected override void _updateCardData()
        {
            m_infoBar.SetType(m_card.Data.EntityType);
            m_infoBar.SetSpawnCost((int)m_card.Data.MatchSpawnCost());
            if(m_card.Data.IsUnit())
            {
                // The star container is only ever enabled here, never turned off.
                m_infoBar.EnableStarContainer();
            }

            if (Player.LocalPlayer.God)
            {
                int playerTeam = Player.LocalPlayer.God.SeatNumber;
                Sprite sprite = null;
                // Seat 0 uses the red-team sprite and seat 1 the blue one. Any other seat logs an
                // error and leaves the current art unchanged, as does a missing sprite.
                if (playerTeam == 0)
                {
                    sprite = m_card.Data.RedTeamSprite;
                }
                else if (playerTeam == 1)
                {
                    sprite = m_card.Data.BlueTeamSprite;
                }
                else
                {
                    Debug.LogError("Shouldn't with a widget shouldn't have a seat number that isn't 0 or 1");
                }

                if (sprite)
                {
                    var image = CharacterArt.GetComponent<Image>();
                    image.sprite = sprite;
                }
            }


        }

        private static void _calculateHashes()
        {
            if(s_hasCalculatedHashes)
            {
                return;
            }

            s_highlightHash = Animator.StringToHash("Highlighted");
            s_closedHash = Animator.StringToHash("Closed");
            s_selectedHash = Animator.StringToHash("Selected");
            s_hasCalculatedHashes = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // When the widget already holds a swapped card of this card type and this card is not
            // that card, hover is ignored entirely; OnPointerDown applies the same rule to clicks.
            if(m_widget.HasSwappedCardType(m_card.Data.CardType) && !m_widget.HasSwappedCard(m_card))
            {
                return;
            }
            
            m_card.SignalHighlighted(true);
            m_mouseOverVisual = true;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            m_card.SignalHighlighted(false);
            m_mouseOverVisual = false;
            
            // Exit always clears highlight and tooltip, even if the matching enter was ignored.
            DestroyToolTip();
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_widget.HasSwappedCardType(m_card.Data.CardType) && !m_widget.HasSwappedCard(m_card))
            {
                return;
            }
            
            m_widget.SelectCard(m_card);
        }

        public void SetSwapBorderVisible(bool visible)
        {
            if (SwapBorder)
            {
                SwapBorder.gameObject.SetActive(visible);
            }
        }
        public override void ToggleDisabledAppearance(bool disabled)
        {
            // Greying out covers the art tint and both info-bar texts; re-enabling restores the
            // tint captured in Awake and lets the info bar reset its own text colors.
            if (disabled)
            {
                if (CharacterArt)
                {
                    CharacterArt.color = DisableSwapColor;
                }
                m_infoBar.SetPopCapTextColor(DisableSwapColor);
                m_infoBar.SetSpawnCostTextColor(DisableSwapColor);
            }
            else
            {
                if (CharacterArt)
                {
                    CharacterArt.color = m_initialCharacterColor;
                }
                m_infoBar.ResetPopCapTextColor();
                m_infoBar.ResetSpawnCostTextColor();
            }
        }
    }
}
