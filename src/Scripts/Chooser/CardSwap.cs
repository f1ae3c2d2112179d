using System;
using RALRENOR.GameStates;
using TMPro;
using UnityEngine;
using UnityEngine.XR;

namespace RALRENOR
{
    /// <summary>
    /// Tracks one half of a swap.
    /// Stores the card's UI element in the unit widget, and its card index in the reserve deck.
    /// Stores the type of card being swapped along with the Undo swap button.
    /// </summary>
    public class CardSwap
    {
        /// Card in hand that is being swapped.
        public ChooserWidgetElement Card;

        /// Index of unit in unit deck
        public int ReserveDeckIndex = -1;

        /// Index of unit in unit widget
        public int SwapIndex = -1;

        /// UI button to undo the swap
        public GameObject UndoSwapButton { get; private set; }

        /// Type of card being swapped: Unit or Spell
        public Rules.CardType CardType;

        /// <summary>
        /// SwapIndex receives playerIndex, the slot in the unit widget, and ReserveDeckIndex
        /// receives reserveIndex, the slot in the reserve deck, so both replace their -1 defaults
        /// at construction.
        /// </summary>
        public CardSwap(Rules.CardType type, ChooserWidgetElement card, int playerIndex, int reserveIndex)
        {
            CardType = type;
            Card = card;
            SwapIndex = playerIndex;
            ReserveDeckIndex = reserveIndex;
        }

        /// <summary>
        /// This should only happen real quick as the buttons are layered oddly.
        /// </summary>
        public void SetUndoSwapButton(GameObject undoButton)
        {
            // Any earlier button is destroyed first, so setting a second button leaves no orphaned
            // undo button in the scene.
            if(UndoSwapButton != null)
            {
                DestroyUndoButton();
            }

            UndoSwapButton = undoButton;
            UndoSwapButton.GetComponentInChildren<TMP_Text>().SetLocTerm("MNU_Undo");
        }

        /// <summary>
        /// The undo button for a card should only be visible under the card in hand it belongs to.
        /// </summary>
        public void PositionUndoButton(ChooserWidgetElement card)
        {
            // Passing false keeps the prefab's local offsets, so the button sits at the same place
            // relative to whichever card it is moved under.
            UndoSwapButton.transform.SetParent(card.transform, worldPositionStays:false);
        }

        public void HideUndoButton()
        {
            // Unity's bool check is false for a destroyed object as well as for null, so this is a
            // no-op once DestroyUndoButton has run.
            if (UndoSwapButton)
            {
                UndoSwapButton.SetActive(false);
            }
        }

        public void ShowUndoButton()
        {
            // Unlike HideUndoButton, this has no check and requires SetUndoSwapButton to have been
            // called first.
            UndoSwapButton.SetActive(true);
        }

        /// <summary>
        /// Destroy button when swaps are cancelled.
        /// </summary>
        public void DestroyUndoButton()
        {
            // Destroy is deferred to the end of the frame; the property keeps the reference, which
            // then compares equal to null.
            UnityEngine.Object.Destroy(UndoSwapButton);
        }
    }
}
