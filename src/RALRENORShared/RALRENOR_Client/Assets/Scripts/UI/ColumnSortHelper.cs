using System.Collections.Generic;

namespace RALRENOR
{
    /// <summary>
    /// Class used to track column sorting status for accordion data tables that can be sorted with multiple columns sorting as tie breakers for the other ones
    /// e.g. this is used to sort player lists so you can display a list of players sorted by score, and for people tying in the score list rank by highest kills
    /// etc...
    /// 
    /// Every time you flip the sorting of a particular column it becomes the most important column to sort the list with and the others are backed out in the order they occurred
    /// </summary>
    public class ColumnSortHelper
    {
        /// <summary>
        /// Ordered list of all the columns used to sort in descending order for columns well flagged as sorted in descending mode
        /// </summary>
        private List<int> m_sortOrder;

        /// <summary>
        /// Simple flag saying whether we will sort in descending order for this column or not
        /// </summary>
        private bool[] m_sortDescending;
        /// <summary>
        /// Equals the constructor's column count as long as FlipSort gets valid indices, since it
        /// removes before it adds.
        /// </summary>
        public int NumColumn
        {
            get { return m_sortOrder.Count; }
        }

        public ColumnSortHelper(int numColumns)
        {
            m_sortDescending = new bool[numColumns];
            m_sortOrder = new List<int>();

            for (int idx = 0; idx < numColumns; idx++)
            {
                m_sortOrder.Add(idx);
            }
        }

        /// <summary>
        /// Moves the column to the end of m_sortOrder and toggles it. For example, with three
        /// columns [0,1,2], FlipSort(0) gives [1,2,0]. Columns start ascending, so the first flip
        /// returns true. columnIdx must be below numColumns.
        /// </summary>
        public bool FlipSort(int columnIdx)
        {
            m_sortOrder.Remove(columnIdx);
            m_sortOrder.Add(columnIdx);
            return m_sortDescending[columnIdx] = !m_sortDescending[columnIdx];
        }

        /// <summary>
        /// order indexes m_sortOrder; NumColumn - 1 gives the most recently flipped column.
        /// </summary>
        public int SortColumn(int order)
        {
            return m_sortOrder[order];
        }

        public bool SortDescending(int columnIdx)
        {
            return m_sortDescending[columnIdx];
        }
    }
}
