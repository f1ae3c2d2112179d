/*
 * Answers card queries during a match: NormalCardInfoProvider reads spawn cost and max population
 * from the common card data, reports no health change and a weight multiplier of 1, and ignores
 * whether the caller is AI.
 */
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.GameModes
{
    // caches certain card info and makes it easily accessible without constantlly re-referencing the GameplayDataManager
    public class NormalCardInfoProvider : ICardInfoProvider
    {
        private CommonData m_commonData;

        /// <summary>
        /// Common data may be omitted; it is then fetched from GameplayDataManager on first use and
        /// kept for later calls.
        /// </summary>
        public NormalCardInfoProvider(CommonData commonData = null)
        {
            m_commonData = commonData;
        }

        public float GetSpawnCost(CardName card, bool isAI)
        {
            return _getCardData(card).SpawnCost;
        }

        public int GetMaxPopulation(CardName card, bool isAI)
        {
            return _getCardData(card).MaxPopulation;
        }

        public int GetHealthDelta(CardName card, bool isAI)
        {
            return 0;
        }

        public float GetWeightMult(CardName card)
        {
            return 1f;
        }

        private ChooserWidgetElementData _getCardData(CardName card)
        {
            _checkCommonData();
            return m_commonData.GetCardDataByName(card);
        }

        private void _checkCommonData()
        {
            // The lookup runs only while no common data is held, so a value passed to the
            // constructor is never replaced.
            if (!m_commonData)
                m_commonData = GameplayDataManager.Instance.Data;
        }
    }

    public class NullCardInfoProvider : ICardInfoProvider
    {
        public float GetSpawnCost(CardName card, bool isAI)
        {
            throw new System.NotImplementedException();
        }

        public int GetMaxPopulation(CardName card, bool isAI)
        {
            throw new System.NotImplementedException();
        }

        public int GetHealthDelta(CardName card, bool isAI)
        {
            throw new System.NotImplementedException();
        }

        public float GetWeightMult(CardName card)
        {
            throw new System.NotImplementedException();
        }
    }
}
