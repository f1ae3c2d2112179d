/*
 * Gives 1-based ids to the AI player's flag towers. The towers are fetched once and ordered by a
 * fixed position key, and positions can be sorted the same way so that they match those ids.
 */
using System.Collections.Generic;
using System.Linq;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.UI;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	public class EnemyTowerTracker
	{
		/// <summary>
		/// Must be set before the first lookup, because the query filters entities by this player.
		/// </summary>
		public static AIPlayer AiInstance;

		private FlagTower[] m_enemyTowers;

		public FlagTower GetTowerFromId(int id)
		{
			// Fills the array lazily. An empty result is queried again on the next call.
			if (m_enemyTowers == null || m_enemyTowers.Length == 0)
			{
				m_enemyTowers = EntityManager.Instance.GetEntitiesOfGod(
					AiInstance, EntityType.FlagTower).OrderBy(t => _towerSort(t.Position)).Cast<FlagTower>().ToArray();
			}
			if (m_enemyTowers.Length == 0)
				return null;

			// Ids start at 1, so id 1 maps to index 0.
			var towerIndex = id - 1;
			return m_enemyTowers.ItemClamped(towerIndex);
		}

		public static List<Vector3> SortPosList(List<Vector3> positions)
		{
			return positions.OrderBy(_towerSort).ToList();
		}

		static float _towerSort(Vector3 pos)
		{
			// Sort key x*1.1+z. For example, (2,0,3) gives 5.2 and (3,0,1) gives 4.3, so the
			// second comes first.
			return pos.x * 1.1f + pos.z;
		}

		public FlagTower[] GetAllTowers()
		{
			// Returns null until GetTowerFromId has filled the array.
			return m_enemyTowers;
		}

		public void OnDrawGizmos()
		{
			if (m_enemyTowers != null)
			{
				for (int i = 0; i < m_enemyTowers.Length; i++)
				{
					FlagTower tower = m_enemyTowers[i];
					DrawUtil.DrawString(i + 1, tower.Position);
				}
			}
		}
	}
}
