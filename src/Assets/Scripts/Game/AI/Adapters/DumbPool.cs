/*
 * An IObjectPool that never reuses objects: each GetObject call runs the generator for a new
 * instance and increments GiveCount.
 */
using System;

namespace RALRENOR.AI
{

    public class DumbPool<T> : IObjectPool<T>
    {
        public DumbPool( Func<T> objectGenerator )
        {
            m_objectGenerator = objectGenerator;
        }

        public T GetObject()
        {
            ++GiveCount;
            return m_objectGenerator();
        }

        public int GiveCount { get; private set; }

        private readonly Func<T> m_objectGenerator;
    }

}
