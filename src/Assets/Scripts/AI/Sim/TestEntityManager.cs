/*
 * Keeps simulation entities grouped by owning god in a dictionary of lists. AddEntity appends the
 * entity and notifies Tactics when it is set. The query methods create an empty list for an unseen
 * god, so lookups never fail on a missing key. RemoveEntity searches every god's list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RALRENOR.AI
{
	public class TestEntityManager : IEntityManager
	{
		public AITactics Tactics;

		/// <summary>
		/// Lists keep insertion order. An entity added under two gods appears in both lists.
		/// </summary>
		private Dictionary<IGod, List<TestEntity>> m_entities = new Dictionary<IGod, List<TestEntity>>();

		public void AddEntity(IGod god, TestEntity entity)
		{
			if (!m_entities.ContainsKey(god))
			{
				m_entities[god] = new List<TestEntity>();
			}
			m_entities[god].Add(entity);

			if (Tactics != null)
			{
				Tactics.OnAddEntity(entity);
			}
		}

		/// <summary>
		/// Returns a new list on each call. If ofType has bits inside EntityTypeMask, entities are
		/// matched with IsType on those bits only; otherwise they are matched with IsA on the whole
		/// value, which is Any by default.
		/// </summary>
		public List<TestEntity> GetEntitiesOfGod(IGod god, EntityType ofType = EntityType.Any)
		{
			if (!m_entities.ContainsKey(god))
			{
				m_entities[god] = new List<TestEntity>();
			}

			var ret = new List<TestEntity>();
			List<TestEntity> entities = m_entities[god];
			for (int i = 0; i < entities.Count; i++)
			{
				var realEntity = entities[i];
				var etypeMask = (int) ofType & (int) EntityType.EntityTypeMask;
				if (etypeMask != 0 && realEntity.IsType((EntityType) etypeMask))
				{
					ret.Add(realEntity);
				}
				else if (etypeMask == 0 && realEntity.IsA(ofType))
				{
					ret.Add(realEntity);
				}
			}
			// Consistency check: logs an error for each entity stored under a god that is not its
			// OwnerGod.
			foreach (var teste in entities)
			{
				if (teste.OwnerGod != god)
				{
					RALRENORLog.Error("owner of entity is wrong god");
				}
			}
			return ret;
		}

		/// <summary>
		/// Counts exact card-name matches; an unseen god yields 0 after its empty entry is created.
		/// </summary>
		public int CountEntitiesOfGod(IGod god, CardName cardName)
		{
			if (!m_entities.ContainsKey(god))
			{
				m_entities[god] = new List<TestEntity>();
			}

			int ret = 0;
			var entites = m_entities[god];
			for (int i = 0; i < entites.Count; i++)
			{
				if (entites[i].Name == cardName)
				{
					ret++;
				}
			}

			return ret;

		}

		/// <summary>
		/// Tries every list, so removal works even if the entity's owner changed after it was
		/// added; List.Remove drops only the first occurrence in each list.
		/// </summary>
		public void RemoveEntity(TestEntity entity)
		{
			int count = 0;
			foreach (var kvp in m_entities)
			{
				if (kvp.Value.Remove(entity))
				{
					count++;
					_log(kvp.Key);
				}
			}
		}

		/// <summary>
		/// Clears every list but keeps the god keys.
		/// </summary>
		public void RemoveAllEntities()
		{
			foreach (var kvp in m_entities)
			{
				kvp.Value.Clear();
			}
		}

		public override string ToString()
		{
			var str1 = m_entities.Keys.Select(g => g.GetHashCode().ToString()).ToArray();
			var ret = "TestEntityManager: " + string.Join(", ", str1);
			return ret;
		}

		[System.Diagnostics.Conditional("AI_DEBUG")]
		private void _log(string s)
		{
		}

		[System.Diagnostics.Conditional("AI_DEBUG")]
		void _log(IGod god)
		{
		}
		
	}
}
