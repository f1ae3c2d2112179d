/*
 * Scales each action's base weight by a factor in the range 0 to 1. The factor drops by 0.4 each
 * time the action is done, unless the action sets DoNotDiminish, and recovers 0.05 per unit of
 * AIUtil.DebugTime. Recovery is applied before every weight read and before a penalty, so elapsed
 * time is credited first.
 */
using UnityEngine;

namespace RALRENOR.AI
{
	public class TimeWeightedActionList : PassThroughActionList
	{
		private const float PER_USE_PENALTY = 0.4f;
		private const float INCREASE_RATE = 0.05f;

		/// <summary>
		/// Parallel to the base list's action indices; every entry starts at 1.
		/// </summary>
		private float[] m_weights;
		private float m_lastUpdateTime;

		public TimeWeightedActionList(IAIActionList baseList, AITactics tactics)
			: base(baseList, tactics)
		{
			m_weights = new float[baseList.NumActions];
			for (int i = 0; i < m_weights.Length; i++)
			{
				m_weights[i] = 1f;
			}

			m_lastUpdateTime = AIUtil.DebugTime();
		}

		/// <summary>
		/// Example: an action used once drops from 1 to 0.6, reads 0.8 after 4 time units, and is
		/// clamped back to 1 after 8 or more.
		/// </summary>
		public override float GetActionWeight(int actionIndex)
		{
			_update();

			return base.GetActionWeight(actionIndex) * m_weights[actionIndex];
		}

		public override void OnDoAction(IAIAction a)
		{
			base.OnDoAction(a);
			_update();
			int actionIndex = GetActionIndex(a);
			if (a.DoNotDiminish == false)
			{
				// No clamp is applied here. Two quick uses from 0.6 reach -0.2, which the next
				// _update lifts to 0 or just above.
				m_weights[actionIndex] -= PER_USE_PENALTY;
			}
		}

		private void _update()
		{
			var curTime = AIUtil.DebugTime();
			for (int i = 0; i < m_weights.Length; i++)
			{
				m_weights[i] += (curTime - m_lastUpdateTime) * INCREASE_RATE;
				// The clamp keeps factors between 0 and 1, so a long idle gap cannot push a weight
				// above its base value.
				m_weights[i] = Mathf.Clamp01(m_weights[i]);
			}

			m_lastUpdateTime = curTime;
		}
	}
}
