/*
 * Wraps a God passed in at construction, with a move counter starting at zero.
 */
namespace RALRENOR
{
    public class GodMoveFileSaver
    {
        private readonly God m_god;
        private int m_moveCount = 0;

        public GodMoveFileSaver(God god)
        {
            m_god = god;
        }

        public void SaveMove()
        {
        }
    }
}
