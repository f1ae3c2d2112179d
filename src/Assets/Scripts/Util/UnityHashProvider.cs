/*
 * Maps names to Unity runtime ids: Animator hashes, NavMesh agent type ids by settings name, and
 * NavMesh area masks. Each name hashed through GetAnimHash is remembered so HashToString can turn
 * the hash back into text. If two names share a hash, the later one is kept.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR
{
	/// <summary>
	/// Unity-specific implementation of the IHashProvider interface.
	/// </summary>
	public class UnityHashProvider : IHashProvider
	{
		private Dictionary<int, string> m_hash2Name = new Dictionary<int, string>();

		public int GetAnimHash(string s)
		{
			int retVal = Animator.StringToHash(s);
			m_hash2Name[retVal] = s;
			return retVal;
		}

		public string HashToString(int hash)
		{
			if (m_hash2Name.ContainsKey(hash))
				return m_hash2Name[hash];

			// Hashes never passed through GetAnimHash come back as a readable placeholder instead
			// of throwing.
			return "unknownhash:" + hash;
		}

		public int GetNavAgentID(string s)
		{
			// Scans the NavMesh agent settings in index order and returns the first whose name
			// equals s exactly; if none matches, it throws.
			int count = NavMesh.GetSettingsCount();
			for (int i = 0; i < count; i++)
			{
				var settings = NavMesh.GetSettingsByIndex(i);
				var id = settings.agentTypeID;
				if (NavMesh.GetSettingsNameFromID(id) == s)
					return id;
			}

			throw new Exception("Cannot find agent id nav mesh agent type : " + s + " !");
		}

		public int GetNavAreaMask(string s)
		{
			// Area index n becomes bit n; for example, area 3 gives mask 8, and masks can be
			// combined with |.
			return 1 << NavMesh.GetAreaFromName(s);
		}
	}
}
