/*
 * Lowers the weight of actions chosen recently. Each of the last five actions done that sits at
 * the same index takes 0.2 off a multiplier that starts at 1, unless that action sets
 * DoNotDiminish.
 */
using System.Collections.Generic;

namespace RALRENOR.AI
{
	public class RollingActionList : PassThroughActionList
	{
		private readonly Queue<IAIAction> m_actionQueue = new Queue<IAIAction>();
		private const int QUEUE_SIZE = 5;

		public RollingActionList(IAIActionList baseList, AITactics tactics) : base(baseList, tactics)
		{
		}

		public override float GetActionWeight(int actionIndex)
		{
			float globalMul = 1;
			foreach (var queueItem in m_actionQueue)
			{
				var queueAction = queueItem;
				if (!queueAction.DoNotDiminish && GetActionIndex(queueAction) == actionIndex)
					globalMul -= .2f;
			}
			return base.GetActionWeight(actionIndex)*globalMul;
		}

		public override void OnDoAction(IAIAction a)
		{
			base.OnDoAction(a);
			m_actionQueue.Enqueue(a);
			while (m_actionQueue.Count > QUEUE_SIZE)
			{
				m_actionQueue.Dequeue();
			}
		}
	}
}
