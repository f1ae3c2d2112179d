/*
 * Adds randomness to the wrapped list. Each action's weight is scaled by its own random factor
 * between 0.8 and 1, and the factors are rerolled after every action is done.
 */
using RALRENOR.AI;

namespace RALRENOR.AI
{
	public class RandomWeightedActionList : PassThroughActionList
	{
		private float[] m_weights;

		public RandomWeightedActionList(IAIActionList baseList, AITactics tactics) : base(baseList, tactics)
		{
			// The array is sized once, from the base list's action count at construction.
			m_weights = new float[baseList.NumActions];
			_setWeights();
		}

		public override float GetActionWeight(int actionIndex)
		{
			return base.GetActionWeight(actionIndex)*m_weights[actionIndex];
		}

		public override void OnDoAction(IAIAction a)
		{
			base.OnDoAction(a);
			_setWeights();
		}

		private void _setWeights()
		{
			for (int i = 0; i < m_weights.Length; i++)
			{
				m_weights[i] = AIBrain.RandRange(.8f, 1);
			}
		}
	}
}
