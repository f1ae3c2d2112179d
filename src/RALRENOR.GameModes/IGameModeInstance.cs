namespace RALRENOR.GameModes
{
	/// <summary>
	/// A running Trials game mode. GameManager calls its hooks each frame and at each phase of the match and
	/// checks its win and lose decisions before its own rules.
	/// </summary>
	public interface IGameModeInstance
	{
		/// <summary>True once the user has met the mode's winning condition.</summary>
		bool UserWon { get; }

		/// <summary>True once the user has met the mode's losing condition.</summary>
		bool UserLost { get; }

		/// <summary>Whether the user loses when the last round ends without a winner.</summary>
		bool UserLosesAtEnd { get; }

		/// <summary>Called each frame of the war; returns a message to show, or null.</summary>
		MessageInfo Update();

		/// <summary>Called when a round is over; returns a message to show, or null.</summary>
		MessageInfo OnRoundOver();

		/// <summary>Called when the prepare-for-war phase of round <paramref name="roundNumber"/> starts.</summary>
		void OnPrepareForWarStart(int roundNumber);

		/// <summary>Called when the war starts.</summary>
		void OnWarStart();

		/// <summary>Called when the match is over.</summary>
		void OnGameOver(bool userWon);

		/// <summary>Draws the mode's debug gizmos.</summary>
		void OnDrawGizmos();
	}
}
