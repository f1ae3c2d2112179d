/*
 * Answers card stats for trial matches from the current round's overrides via the match settings.
 * For spawn cost and max population, an override of 0 falls back to the global card data, which is
 * fetched lazily. Health delta and weight come only from the round data.
 */
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	class TrialCardInfoProvider:ICardInfoProvider
    {
	    private readonly TheTrialsMatchSettings m_matchSettings;
        /// <summary>
        /// Filled on the first fallback lookup and reused after that.
        /// </summary>
        private CommonData m_commonData;

        public TrialCardInfoProvider(TheTrialsMatchSettings matchSettings)
	    {
	        m_matchSettings = matchSettings;
	    }


        public float GetSpawnCost(CardName card, bool isAI)
        {
            float valueOverwrite = m_matchSettings.RoundData.GetSpawnCost(card, isAI);
            // An override of exactly 0 counts as none. For example, a round value of 0 makes the
            // card data's SpawnCost apply instead.
            if (valueOverwrite != 0)
            {
                return valueOverwrite;
            }
            _checkSetData();
            return m_commonData.GetCardDataByName(card).SpawnCost;
        }

	    public int GetMaxPopulation(CardName card, bool isAI)
	    {
	        int maxPopOverwrite = m_matchSettings.RoundData.GetMaxPopulation(card, isAI);
	        if (maxPopOverwrite != 0)
	        {
	            return maxPopOverwrite;
	        }
	        _checkSetData();
	        return m_commonData.GetCardDataByName(card).MaxPopulation;
	    }

	    /// <summary>
	    /// Unlike cost and population, this has no fallback, so the round's value is returned even
	    /// when it is 0.
	    /// </summary>
	    public int GetHealthDelta(CardName card, bool isAI)
	    {
	        return m_matchSettings.RoundData.GetHealthDelta(card, isAI);
	    }

	    public float GetWeightMult(CardName card)
	    {
	        return m_matchSettings.RoundData.GetWeightMult(card);
	    }

        private void _checkSetData()
        {
            // GameplayDataManager.Instance must exist by the first fallback lookup.
            if(m_commonData==null)
            {
                m_commonData = GameplayDataManager.Instance.Data;
            }
        }
    }
}
