using RALRENOR.AI;

namespace RALRENOR.GameModes
{
	/// <summary>
	/// The match's card values: spawn cost, population cap, health change and the AI's weight for each card
	/// (normal costs, practice difficulty or a trial's overrides).
	/// </summary>
	public interface ICardInfoProvider
	{
		float GetSpawnCost(CardName card, bool isAI);

		int GetMaxPopulation(CardName card, bool isAI);

		int GetHealthDelta(CardName card, bool isAI);

		float GetWeightMult(CardName card);
	}
}
