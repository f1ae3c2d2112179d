/*
 * Allocates one flag per ErrorType, sized by the NumErrors sentinel; ShouldReport returns false
 * for every type.
 */
namespace RALRENOR.AI
{
    public class AIErrorTracker
    {
        public enum ErrorType
        {
            AddEntityPosition,
            NumErrors
        }

        private bool[] m_reportedErrors = new bool[ (int)ErrorType.NumErrors ];

        public bool ShouldReport( ErrorType errorType )
        {
            return false;
        }
    }
}
