/*
 * Static registry of ObjectPools keyed by lower-cased pool name, so lookups ignore case. An
 * unknown name returns null, and registering a second pool under an existing name throws.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace RALRENOR
{
	public class ObjectPoolManager
	{
		private static Dictionary<string, ObjectPool> m_pools = new Dictionary<string, ObjectPool>();

		public static ObjectPool GetPool(string name)
		{
			var lowerName = name.ToLower();
			if (!m_pools.ContainsKey(lowerName))
			{
				return null;
			}
			return m_pools[lowerName];
		}

		public static void RegisterPool(ObjectPool pool)
		{
			string lowerName = pool.Name.ToLower();
			if (m_pools.ContainsKey(lowerName))
			{
				throw new Exception("Trying to register an Object Pool with a name that already exists: " + lowerName);
			}

			m_pools[lowerName] = pool;
		}
	}
}
