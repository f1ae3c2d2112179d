/*
 * A trial mode that never reports a win or a loss and keeps only the base shield behaviour.
 */
namespace RALRENOR.GameModes.Trials
{
	public class FirstToFallGameMode : BaseGameMode
	{
		public FirstToFallGameMode(MatchData matchData) : base(matchData)
		{
		}

		public override bool UserWon  => false;
		public override bool UserLost => false;
		public override bool UserLosesAtEnd => false;
	}
}
