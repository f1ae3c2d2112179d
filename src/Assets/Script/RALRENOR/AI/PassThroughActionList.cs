/*
 * Wraps another AI action list and forwards every member to it except GetBestAction. GetBestAction
 * runs the shared AIActionList selection with this wrapper, its actions and the tactics data.
 * Subclasses override the virtual members to change how actions are weighted.
 */
using System.Collections.Generic;
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.AI
{
	public class PassThroughActionList : IAIActionList
	{
		private IAIActionList m_baseList;
		private readonly AITactics m_tactics;

		public PassThroughActionList(IAIActionList baseList, AITactics tactics)
		{
			m_baseList = baseList;
			m_tactics = tactics;
		}

		public List<IAIAction> Actions
		{
			get { return m_baseList.Actions; }
		}

		public virtual IAIAction GetBestAction(float skillLevel)
		{
			return AIActionList.GetBestAction(this, Actions, skillLevel, m_tactics.Data);
		}

		public virtual int NumActions
		{
			get { return m_baseList.NumActions; }
		}

		public virtual float GetActionWeight(int actionIndex)
		{
			return m_baseList.GetActionWeight(actionIndex);
		}

		public virtual void OnDrawGizmos()
		{
			m_baseList.OnDrawGizmos();
		}

		public virtual void OnDoAction(IAIAction a)
		{
			m_baseList.OnDoAction(a);
		}

		public virtual int GetActionIndex(IAIAction action)
		{
			return m_baseList.GetActionIndex(action);
		}
	}
}
