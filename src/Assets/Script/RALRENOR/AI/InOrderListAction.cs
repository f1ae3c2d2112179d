/*
 * Treats a fixed sequence of AI actions as one action that plays its steps in order, moving one
 * step forward each time a step completes. Card and GetPosition come from the step at
 * m_actionIndex. Weight rates all the steps still to come and returns zero if any of their cards
 * is missing or can't be played, would go over its population cap, or costs more in total than the
 * magic pool holds. OnDone moves the index forward and wraps it to 0 after the last step.
 */
using System;
using System.Linq;
using RALRENOR.GameModes;
using UnityEngine;
using JetBrains.Annotations;
using RALRENOR.AI;

namespace RALRENOR.AI
{
	internal class InOrderListAction : BaseAction
	{
		private IAIAction[] m_actions;
		/// <summary>
		/// Index of the next step to run; OnDone sets it back to 0 once it reaches the end of
		/// m_actions.
		/// </summary>
		private int m_actionIndex;
		private Func<float> m_startWeight;
		private TestGod m_god;

		public InOrderListAction([NotNull] Func<float> startWeight, TestGod god,
		                         params IAIAction[] actions)
		{
			if (startWeight == null)
				throw new ArgumentNullException("startWeight");
			m_actions = actions;
			m_startWeight = startWeight;
			m_god = god;
			// Stays true while the sequence is in progress, so RollingActionList does not lower
			// this action's weight for repeated picks. OnDone clears it after the first full pass.
			DoNotDiminish = true;
		}

		public override CardName Card
		{
			get { return _currentAction.Card; }
		}

		public override Vector3? GetPosition()
		{
			return _currentAction.GetPosition();
		}

		public override float Weight
		{
			get
			{
				for (int i = m_actionIndex; i < m_actions.Length; i++)
				{
					var a = m_actions[i];
					if (AIUtil.GetCardData(m_god.Cards, a.Card) == null)
						return 0;
					if (!_canCardBePlayed(a.Card))
						return 0;
				}
				if (!_canSpawnAll())
					return 0;
				if (m_god.MagicPool < _remainingCost())
					return 0;

				// The weight grows as the sequence advances. With a start weight of 2, a current
				// step weight of 0.5 and an index of 2, the result is 2 + 0.5*2*3 = 5. At index 0
				// only the start weight counts.
				return m_startWeight() + _currentAction.Weight*m_actionIndex*3;
			}
		}

		private float _remainingCost()
		{
			float cost = 0;
			for(int i = m_actionIndex; i < m_actions.Length; i++)
			{
				cost += m_god.GetCardCost(m_actions[i].Card);
			}
			return cost;
		}

		private bool _canSpawnAll()
		{
			var provider = m_god.CardInfoProvider;
			var chooserProvider = m_god.ChooserWidgetProvider;
			var cardInstanceList = chooserProvider.GetCardInstanceList();
			for(int i = m_actionIndex; i < m_actions.Length; i++)
			{
				var a = m_actions[i];
				var card = a.Card;
				string cardName = cardInstanceList.GetCardInstance(card).GetData().GoogleSheetsName;
				var maxPop = provider.GetMaxPopulation(card, m_god.IsAI);
				var curpop = chooserProvider.GetUnitCount(cardName);
				// Counts every remaining step that uses this card, so repeats of one card are
				// checked together. With steps A, A, B left, 3 A units alive and a cap of 4, the
				// check fails because 3 + 2 > 4.
				var thisMultiple = _cardsRequired(card);
				if (curpop + thisMultiple > maxPop)
					return false;
			}
			return true;
		}

		private int _cardsRequired(CardName card)
		{
			int retval = 0;
			for (int i = m_actionIndex; i < m_actions.Length; i++)
			{
				var a = m_actions[i];
				if (a.Card == card)
					retval++;
			}
			return retval;
		}

		public override string DebugInfo
		{
			get
			{
				return string.Join(",", m_actions.Select(a => a.DebugInfo).ToArray());
			}
		}

		private IAIAction _currentAction
		{
			get
			{
				if (m_actionIndex >= m_actions.Length)
					return null;
				else
					return m_actions[m_actionIndex];
			}
		}

		private bool _canCardBePlayed(CardName cardName)
		{
			var card = _getCardInHand(cardName);
			return card != null && card.CanBePlayed(false);
		}

		public override void OnDone()
		{
			m_actionIndex++;
			if (m_actionIndex >= m_actions.Length)
			{
				DoNotDiminish = false;
				m_actionIndex = 0;
			}
		}

		private CardInstance _getCardInHand(CardName cardName)
		{
			return m_god.GetCardInstanceList().GetCardInstance(cardName);
		}
	}
}
