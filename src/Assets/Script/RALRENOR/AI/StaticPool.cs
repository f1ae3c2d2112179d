using System;
using System.Collections.Generic;

namespace RALRENOR.AI
{
	public class StaticPool<T> : IObjectPool<T>, IStaticPool
	{
		private readonly string m_debugName;
		private int m_curObj;
		private List<T> m_objects;

		public StaticPool(Func<T> objectGenerator, int size, string debugName = null)
		{
			m_debugName = debugName;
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
			return m_objects[m_curObj++];
		}
	}
}
