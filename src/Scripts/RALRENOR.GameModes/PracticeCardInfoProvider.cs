/*
 * Supplies card stats for practice matches. AI cards take overrides from the DifficultyInfo of the
 * current difficulty. Anything without an override, and every user card, falls back to a
 * NormalCardInfoProvider.
 */
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;

namespace RALRENOR.GameModes
{
	public class PracticeCardInfoProvider : ICardInfoProvider
	{
		private readonly IDifficultyInfoProvider m_difficultyInfoProvider;
		private NormalCardInfoProvider           m_normalCardInfo;

		public PracticeCardInfoProvider(IDifficultyInfoProvider difficultyInfoProvider, CommonData data)
		{
			m_difficultyInfoProvider = difficultyInfoProvider;
			m_normalCardInfo         = new NormalCardInfoProvider(data);
		}

		public float GetSpawnCost(CardName card, bool isAI)
		{
			var info = _getCardInfo(card, isAI);
			if (info != null)
				return info.SpawnCost;
			return m_normalCardInfo.GetSpawnCost(card, isAI);
		}

		public int GetMaxPopulation(CardName card, bool isAI)
		{
			var info = _getCardInfo(card, isAI);
			if (info != null)
				return info.MaxPopulation;
			return m_normalCardInfo.GetMaxPopulation(card, isAI);
		}

		public int GetHealthDelta(CardName card, bool isAI)
		{
			var info = _getCardInfo(card, isAI);
			if (info != null)
				return info.HealthDelta;
			return m_normalCardInfo.GetHealthDelta(card, isAI);
		}

		public float GetWeightMult(CardName card)
		{
			var info = _getCardInfo(card, true);
			if (info != null)
				return info.WeightMult;
			return m_normalCardInfo.GetWeightMult(card);
		}

		/// <summary>
		/// The user side always returns null here, so user stats always come from the normal
		/// provider.
		/// </summary>
		private MatchData.RoundData.CardInfo _getCardInfo(CardName card, bool isAI)
		{
			if (isAI)
				return _getDifficultyInfo().GetCardInfo(card);
			return null;
		}

		/// <summary>
		/// Looked up on each call, so a change of Difficulty takes effect at once.
		/// </summary>
		private DifficultyInfo _getDifficultyInfo() =>
			m_difficultyInfoProvider.DifficultyList.GetDifficultyInfo(m_difficultyInfoProvider.Difficulty);
	}
}
