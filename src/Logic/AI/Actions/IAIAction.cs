using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// One card play that the AI brain can score, pick and carry out: the card, where to place it and how much it is worth now.
	/// </summary>
	public interface IAIAction
	{
		CardName Card { get; }

		ActionType Type { get; }

		/// <summary>
		/// How much the action is worth now; 0 or less when it should not be played.
		/// </summary>
		float Weight { get; }

		/// <summary>
		/// Works out what the weight and position depend on, before they are read.
		/// </summary>
		void Calculate();

		/// <summary>
		/// Where to place the card, or null when there is no good spot.
		/// </summary>
		Vector3? GetPosition();

		string DebugInfo { get; }

		/// <summary>
		/// Playing it again should not lower its weight (see RollingActionList).
		/// </summary>
		bool DoNotDiminish { get; }

		bool DelayAction { get; }

		/// <summary>
		/// Played while preparing for war rather than during the war.
		/// </summary>
		bool PrepareForWar { get; set; }

		/// <summary>
		/// Called once the brain has played it.
		/// </summary>
		void OnDone();
	}
}
