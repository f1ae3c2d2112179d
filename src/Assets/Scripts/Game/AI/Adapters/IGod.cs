using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// The AI's view of a player: backed by a live God in the match (GameGod) or by a simulated one (TestGod).
	/// </summary>
	public interface IGod
	{
		string ID { get; }

		int SeatNumber { get; }

		bool IsAI { get; }

		IGod GetOpponent();

		IRegionOwner AsRegionOwner { get; }

		CardInstanceList GetCardInstanceList();

		IChooserWidgetProvider ChooserWidgetProvider { get; }

		/// <summary>
		/// The live God behind this view, or null for a simulated one.
		/// </summary>
		God GetGameGod { get; }

		float MagicPool { get; }

		float MagicFillRate { get; }

		bool BetweenRounds { get; }

		bool PreparingForWar { get; }

		bool WarBegun();

		Color Color { get; }

		float GetCardCost(CardName card);

		float GetWeightMult(CardName card);

		List<ChooserWidgetElementData> Cards { get; }
	}
}
