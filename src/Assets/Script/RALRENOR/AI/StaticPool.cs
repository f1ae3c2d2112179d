/*
 * Object pool that creates size objects up front and hands them out in order, making more when it
 * runs out. Reset only rewinds the cursor, so objects given out earlier are handed out again and
 * callers must stop using them first. GiveCount totals every handout and is not reset.
 */
using System;
using System.Collections.Generic;

namespace RALRENOR.AI
{
	public class StaticPool<T> : IObjectPool<T>, IStaticPool
	{
		private readonly string m_debugName;
		private int m_curObj;
		private List<T> m_objects;
		private readonly Func<T> m_objectGenerator;

		public StaticPool(Func<T> objectGenerator, int size, string debugName = null)
		{
			m_debugName = debugName;
			m_objectGenerator = objectGenerator;
			m_objects = new List<T>(size);
			for (int i = 0; i < size; i++)
			{
				m_objects.Add(objectGenerator());
			}
		}

		public int GiveCount { get; private set; }

		public void Reset()
		{
			m_curObj = 0;
		}

		public T GetObject()
		{
			GiveCount++;
			if (m_curObj >= m_objects.Count)
			{
				m_objects.Add(m_objectGenerator());
			}
			return m_objects[m_curObj++];
		}
	}
}
