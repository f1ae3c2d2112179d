using System.Collections.Generic;

namespace RALRENOR.AI
{
	/// <summary>
	/// Holds the AI's candidate actions and ranks them; the wrapper lists (PassThroughActionList and its heirs)
	/// add randomness, repeat penalties, recovery over time and in-order combos.
	/// </summary>
	public interface IAIActionList
	{
		List<IAIAction> Actions { get; }

		int NumActions { get; }

		float GetActionWeight(int actionIndex);

		/// <summary>
		/// The index of the action in Actions, or -1.
		/// </summary>
		int GetActionIndex(IAIAction action);

		/// <summary>
		/// The action to play now at this skill level, or null when none is worth playing.
		/// </summary>
		IAIAction GetBestAction(float skillLevel);

		/// <summary>
		/// Tells the list that the action was played.
		/// </summary>
		void OnDoAction(IAIAction a);

		void OnDrawGizmos();
	}
}
