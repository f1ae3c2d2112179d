/*
 * Hands out pre-built objects in round-robin order, wrapping to the first after the last. Each
 * object comes back after as many calls as the pool holds and is reused as it is. GiveCount counts
 * these handouts. In noPool mode, each call instead creates a new object through Activator and is
 * not counted.
 */
using System;
using System.Collections.Generic;

namespace RALRENOR.AI
{
    public class CyclingPool<T> : IObjectPool<T>
    {
        private int m_curObj;
        private List<T> m_objects;
        private readonly bool m_noPool;
        public int GiveCount { get; private set; }

        public CyclingPool(List<T> objects, bool noPool)
        {
            m_objects = objects;
            m_noPool = noPool;
        }

        public CyclingPool(Func<T> objectGenerator, int size, bool noPool = false)
        {
            m_objects = new List<T>(size);

            for (int i = 0; i < size; i++)
            {
                m_objects.Add(objectGenerator());
            }

            m_noPool = noPool;
        }

        public T GetObject()
        {
            if (m_noPool)
            {
                return Activator.CreateInstance<T>();
            }

            GiveCount++;
            T obj = m_objects[m_curObj++];

            if (m_curObj >= m_objects.Count)
            {
                m_curObj = 0;
            }

            return obj;
        }
    }
}
