using RALRENOR.AI;
using RALRENOR.GameModes.Trials;

namespace RALRENOR.GameModes
{
	/// <summary>
	/// The rules of one kind of match (versus, practice, a trial, the unit viewer): whether an AI plays and how
	/// it is set up, the decks, the factions a user may choose, card swapping, the mana multipliers, what happens
	/// to the loser, when the match scroll opens, the Trials game mode and what is done with the result.
	/// </summary>
	public interface IMatchSettings
	{
		/// <summary>Icons, star rules and war message of the mode this match is played in.</summary>
		GameModeData ModeData { get; }

		/// <summary>The running Trials mode (win/lose rules, shields, the king); null outside the Trials.</summary>
		IGameModeInstance GameModeInstance { get; }

		/// <summary>Whether an AI opponent plays this match.</summary>
		bool HasAI { get; set; }

		/// <summary>Whether the AI is spawned when factions are chosen.</summary>
		bool SpawnAIAtChooseFaction { get; }

		/// <summary>Whether the loser leaves the table when the match is over.</summary>
		bool EvictLoser { get; }

		/// <summary>Whether the players choose a faction before the match.</summary>
		bool DoChooseFaction { get; }

		/// <summary>Whether cards may be swapped with the reserves while preparing.</summary>
		bool AllowSwap { get; }

		/// <summary>Whether the match scroll opens by itself on seat assignment or only on request.</summary>
		InitialScrollOptions InitialScrollOptions { get; }

		/// <summary>Mana refill multiplier of the user.</summary>
		float UserMagicMult { get; }

		/// <summary>Mana refill multiplier of the opponent (the AI).</summary>
		float OppMagicMult { get; }

		/// <summary>Puts the user's deck for <paramref name="faction"/> into the card hand.</summary>
		void SetCards(ChooserWidget chooserWidget, Faction faction);

		/// <summary>Gives the AI player its faction, difficulty and deck.</summary>
		void SetupAI(AIPlayer aiPlayer);

		/// <summary>The opponent archetype (name and mask) of this match; null to pick one at random.</summary>
		TrialOpponents.Opponent GetOpponent();

		/// <summary>Whether the user may choose <paramref name="faction"/>.</summary>
		bool IsUserFactionEnabled(Faction faction);

		/// <summary>Card costs, population caps and health changes that hold in this match.</summary>
		ICardInfoProvider CreateCardInfoGetter();

		/// <summary>Called once when the match is over, with its outcome for the local user.</summary>
		void OnMatchOver(MatchResults results);
	}
}
