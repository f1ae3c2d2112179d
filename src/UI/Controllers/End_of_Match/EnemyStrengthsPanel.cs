/*
 * Shows the opponent's boosted cards for a match. Every slot and the empty-state text are hidden
 * first. Then each boosted card from the first round's opponent, for its first faction, that has
 * card data fills the next slot with its sprite and localized name. The empty text is shown only
 * when no slot was filled. With null matchData everything stays hidden.
 */
using System.Collections.Generic;
using TMPro;
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers {
    public class EnemyStrengthsPanel : MonoBehaviour {
        public Image[] EnemyStrengths;
        public TextMeshProUGUI NoEnemyStrengthText;

        public void Setup(MatchData matchData) {
            for (int i = 0; i < EnemyStrengths.Length; ++i) {
                EnemyStrengths[i].gameObject.SetActive(false);
            }

            NoEnemyStrengthText.gameObject.SetActive(false);

            if (matchData != null) {
                MatchData.RoundData roundData = matchData.Rounds[0];

                // Iterate through the CardMap to find the boosted cards
                int boostedCardCount = 0;
                // There must be no more boosted cards with data than EnemyStrengths slots, or
                // _addStrength's indexing throws.
                foreach (KeyValuePair<CardName, MatchData.RoundData.CardInfo> pair in roundData.Opponent.GetCardMap(roundData.Opponent.Factions[0])) {
                    if (pair.Value.IsBoosted) {
                        var cardData = pair.Value.CardData;
                        if (cardData != null) {
                            // The count rises only for cards with data, so slots fill without
                            // gaps. If boosted card A has no data and B does, B takes slot 0.
                            _addStrength(cardData.MenuSprite, cardData.LocalizationKey, boostedCardCount++);
                        }
                    }
                }
                NoEnemyStrengthText.gameObject.SetActive(boostedCardCount == 0);
            }
        }

        void _addStrength(Sprite sprite, string key, int index) {
            EnemyStrengths[index].gameObject.SetActive(true);
            EnemyStrengths[index].GetComponent<Image>().sprite = sprite;
            // The name goes to the first TextMeshProUGUI found under the slot.
            EnemyStrengths[index].GetComponentInChildren<TextMeshProUGUI>().SetLocTerm(key);
        }
    }
}
