/*
 * Holds the state and hooks shared by the trial game modes: a tracker of enemy towers and a
 * ShieldManager built over that tracker and the match data. Subclasses override the win and loss
 * flags and the round hooks. They must call the base Update and OnPrepareForWarStart so that the
 * shields keep working.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	public abstract class BaseGameMode : IGameModeInstance
	{
		protected MatchData     m_matchData;
		protected ShieldManager m_shieldManager;

		protected BaseGameMode(MatchData matchData)
		{
			m_matchData     = matchData;
			// Field initializers run before the constructor body, so m_enemyTowers already exists
			// when it is handed to the ShieldManager here.
			m_shieldManager = new ShieldManager(m_enemyTowers ,m_matchData);
		}

		public abstract bool UserWon     { get; }
		public abstract bool UserLost    { get; }
		public abstract bool UserLosesAtEnd { get; }

		protected EnemyTowerTracker m_enemyTowers = new EnemyTowerTracker();

		public virtual MessageInfo Update()
		{
			m_shieldManager.Update(null);
			return null;
		}

		public bool IsTowerShielded(Tower tower)
		{
			return m_shieldManager.IsTowerShielded(tower);
		}

		public virtual bool DoesTowerHaveTheKing(Tower tower)
		{
			return false;
		}

		public virtual bool DoesTowerNotHaveTheKing(Tower tower)
		{
			return false;
		}

		public virtual int GetTowerOrderlyDestructionNumber(Tower tower)
		{
			return 0;
		}

		public virtual void OnPrepareForWarStart(int roundNumber)
		{
			// Only the first round, number 0, is passed on to the shields. Later rounds reach only
			// the overrides.
			if(roundNumber == 0)
				m_shieldManager.OnPrepareForWarStart();
		}

		public virtual void OnWarStart()
		{
		}

		public virtual void OnGameOver(bool userWon)
		{
		}

		public virtual void OnDrawGizmos()
		{
			m_enemyTowers.OnDrawGizmos();
		}

		public virtual MessageInfo OnRoundOver() => null;

		protected FlagTower _getTowerFromId(int towerId)
		{
			return m_enemyTowers.GetTowerFromId(towerId);
		}

		/// <summary>
		/// Because of the Conditional attribute, calls are removed unless DEBUG is defined, so the
		/// arguments are not even evaluated.
		/// </summary>
		[StringFormatMethod("format"), System.Diagnostics.Conditional("DEBUG")]
		public void _log(string format, params object[] args)
		{
		}
	}
}
