/*
 * Assigns each distinct Vector3 a sequential id in order of first Add. GetAll returns the vectors
 * in an array indexed by that id; the dictionary matches keys by exact component equality.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
	public class VectorArray
	{
		private Dictionary<Vector3, int> m_vectors = new Dictionary<Vector3, int>();

		public int Add(Vector3 v)
		{
			if (m_vectors.ContainsKey(v))
			{
				return m_vectors[v];
			}
			// Ids stay dense because entries are never removed. Adding A, B, C gives 0, 1, 2, and
			// adding A again returns 0.
			int id = m_vectors.Count;
			m_vectors[v] = id;
			return id;
		}

		public Vector3[] GetAll()
		{
			var v = new Vector3[m_vectors.Count];
			foreach (var kvp in m_vectors)
			{
				v[kvp.Value] = kvp.Key;
			}

			return v;
		}
	}
}
