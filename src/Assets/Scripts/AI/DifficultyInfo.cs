/*
 * Holds one AI difficulty setting, edited in the inspector: spawn timing, noise, action clumping,
 * disabled actions and per-card modifiers. GetCardInfo looks up card modifiers through a
 * dictionary keyed by the card's int value. _checkInit builds that dictionary lazily from
 * CardModifiers and fills in each entry's CardData as it goes.
 */
using System;
using System.Collections.Generic;
using RALRENOR.GameModes.Trials;

namespace RALRENOR.AI
{
    [Serializable]
    public class DifficultyInfo
    {
        public float Difficulty; // can be any value
        public float MinTimeBeforeSpawning = 0.1f;
        public float MaxTimeBeforeSpawning = 2;
        public float WaitForActionRoundStart = 4;
        public float MaxAiNoise = 0.5f;
        /// <summary>
        /// Not in use right now. Bound must be on a per-card basis
        /// </summary>
        public float RubberBandBound = 3;
        public float RubberBandDifficulty;
        /// <summary>
        /// Allowable values [1,4]
        /// </summary>
        public float ActionClumpingFactor;
        public float MagicMult = 1;
        public List<ActionType> DisabledActions;

        [Sirenix.OdinInspector.TableList]
        public List<MatchData.RoundData.CardInfo> CardModifiers;

        /// <summary>
        /// Clumping applies only above 1, so a factor of 1 or the default 0 turns it off.
        /// </summary>
        public bool UseActionClumping
        {
            get
            {
                return ActionClumpingFactor > 1.0f;
            }
        }

        /// <summary>
        /// Copies values field by field. DisabledActions and CardModifiers are shared by reference
        /// with the original, and m_cardMap is left null so the clone builds its own map on its
        /// first lookup.
        /// </summary>
        public DifficultyInfo Clone()
        {
            return new DifficultyInfo
            {
                Difficulty = Difficulty,
                MinTimeBeforeSpawning = MinTimeBeforeSpawning,
                MaxTimeBeforeSpawning = MaxTimeBeforeSpawning,
                WaitForActionRoundStart = WaitForActionRoundStart,
                MaxAiNoise = MaxAiNoise,
                RubberBandBound = RubberBandBound,
                RubberBandDifficulty = RubberBandDifficulty,
                ActionClumpingFactor = ActionClumpingFactor,
                MagicMult = MagicMult,
                DisabledActions = DisabledActions,
                CardModifiers = CardModifiers
            };
        }

        public bool IsActionDisabled(ActionType actionType)
        {
            // A null DisabledActions means that no action is disabled.
            if (DisabledActions == null)
            {
                return false;
            }
            return DisabledActions != null && DisabledActions.Contains(actionType);
        }

        /// <summary>
        /// Built by _checkInit and not copied by Clone.
        /// </summary>
        private Dictionary<int, MatchData.RoundData.CardInfo> m_cardMap;

        /// <summary>
        /// Returns null when CardModifiers has no entry for the card.
        /// </summary>
        public MatchData.RoundData.CardInfo GetCardInfo(CardName card)
        {
            _checkInit();
            MatchData.RoundData.CardInfo cardInfo;
            if (m_cardMap.TryGetValue((int)card, out cardInfo))
            {
                return cardInfo;
            }

            // no card info set. return null
            return null;
        }

        public override string ToString()
        {
            // Used as the list element label in DifficultyList's inspector; for example,
            // Difficulty 2, min 0.1, max 2 and bound 3 print as 2.0 w:0.1-2 rbb:3.
            return string.Format("{0:F1} w:{1}-{2} rbb:{3}", Difficulty, MinTimeBeforeSpawning, MaxTimeBeforeSpawning, RubberBandBound);
        }

        private void _checkInit()
        {
            if (m_cardMap == null)
            {
                m_cardMap = new Dictionary<int, MatchData.RoundData.CardInfo>();
            }
            if (CardModifiers == null)
            {
                CardModifiers = new List<MatchData.RoundData.CardInfo>();
            }
            // The map is rebuilt only when its size differs from CardModifiers', so edits that
            // keep the count are not picked up; when two entries name the same card, the later one
            // wins.
            if (m_cardMap.Count != CardModifiers.Count)
            {
                // re-populate the map based on the data structure provided
                m_cardMap = new Dictionary<int, MatchData.RoundData.CardInfo>();
                for (int i = 0; i < CardModifiers.Count; i++)
                {
                    var cardInfo = CardModifiers[i];
                    // Each entry's CardData is filled in place, which also changes entries that
                    // are shared with clones.
                    cardInfo.CardData = AIUtil.GetCardData(cardInfo.Card);
                    m_cardMap[(int)cardInfo.Card] = cardInfo;
                }
            }
        }
    }
}
