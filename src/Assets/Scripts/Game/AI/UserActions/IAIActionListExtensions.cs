/*
 * Runs Calculate on each action in list order; the loop re-reads Count on every pass.
 */
namespace RALRENOR.AI
{
    public static class IAIActionListExtensions
    {
        public static void CalculateActions( this IAIActionList ActionList )
        {
            for ( var i = 0; i < ActionList.Actions.Count; ++i )
            {
                ActionList.Actions[i].Calculate();
            }
        }
    }

}
