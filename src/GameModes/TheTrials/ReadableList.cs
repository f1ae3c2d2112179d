/*
 * Wraps an existing list, exposing only Count and a read indexer over the same list object, so
 * later changes to that list show through.
 */
using System.Collections.Generic;

namespace RALRENOR.GameModes.Trials
{
    public class ReadableList<T>
    {
        private readonly List<T> m_list;

        public ReadableList(List<T> list)
        {
            m_list = list;
        }

        public int Count { get { return m_list.Count; } }
        public T this[int i] { get { return m_list[i]; } }
    }
}
