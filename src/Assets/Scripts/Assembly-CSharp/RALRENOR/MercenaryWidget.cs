using System.Collections.Generic;
using RALRENOR.AI;
using RALRENOR.Rules;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// The reserve ("mercenary") panel beside the hand. It hosts a second ChooserWidget (Widget) holding the
    /// reserve deck and showing the reserve cards of one card type. Choosing one of them swaps it with the card
    /// selected in the parent hand (ChooserWidget.SwapSelectedCards records the swap, so the hand's undo button
    /// can swap it back); the panel then closes and the hand is rebuilt with the new card.
    /// </summary>
    public class MercenaryWidget : MonoBehaviour
    {
        public ChooserWidget Widget;

        private ChooserWidget m_parentWidget;

        public ChooserWidget ParentWidget
        {
            get { return m_parentWidget; }
        }

        /// <summary>The card type the panel shows now.</summary>
        public CardType HandCardType { get; private set; }

        public void SetChooserWidgetParent(ChooserWidget parent)
        {
            m_parentWidget = parent;
            Widget.IsMercenaryWidget = true;
            Widget.OnSelectCard = _onReserveCardSelected;
        }

        /// <summary>Fills the panel with the reserve cards of the type (units, major or minor spells).</summary>
        public void SetHandToCardType(CardType type)
        {
            HandCardType = type;

            Widget.ClearHand();
            Widget.ClearSpells();
            Widget.SetHandToCardType(type);
            Widget.SecondaryCards = new List<ChooserWidgetElement>();
            Widget.SetWidgetTitle(type);

            IChooserWidgetProvider provider = Widget.GetDataProvider();
            if (provider != null)
            {
                // the reserve cards need their instances before a swap marks one of them as swapped in
                provider.GetCardInstanceList().AddCards(Widget.PrimaryCards, provider);
            }

            Widget.UpdateActiveLayout();
            Widget.FinishHandUpdate();
        }

        private void _onReserveCardSelected(ChooserWidgetElement reserveCard)
        {
            if (m_parentWidget == null || reserveCard == null || reserveCard.IsCardLocked())
            {
                return;
            }

            ChooserWidgetElement handCard = m_parentWidget.GetCurrentCard();
            if (handCard == null || handCard.Data.CardType != reserveCard.Data.CardType)
            {
                return;
            }

            CardType type = reserveCard.Data.CardType;
            int playerIndex = _indexOfCard(m_parentWidget.PlayerDeck, type, handCard);
            int reserveIndex = _indexOfCard(Widget.PlayerDeck, type, reserveCard);
            if (playerIndex == -1 || reserveIndex == -1)
            {
                return;
            }

            m_parentWidget.SwapSelectedCards(type, playerIndex, reserveIndex, Widget.PlayerDeck);

            if (!Widget.IsClosed())
            {
                Widget.Close();
            }

            m_parentWidget.SetHandToUnitsAndSpells();
            m_parentWidget.Open(Vector3.zero);
        }

        private static int _indexOfCard(CardList deck, CardType type, ChooserWidgetElement card)
        {
            if (deck == null)
            {
                return -1;
            }

            List<ChooserWidgetElement> cards = deck.GetCardListForType(type);
            if (cards == null)
            {
                return -1;
            }

            for (int i = 0; i < cards.Count; ++i)
            {
                if (cards[i] != null && cards[i].Data == card.Data)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
