/*
 * Settings for a versus match in War mode. An optional AI opponent is set up with the stored
 * faction and difficulty. The loser is evicted, both players may choose and swap factions, and
 * magic multipliers stay at 1.0.
 */
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using static RALRENOR.GameModes.Trials.TrialOpponents;
using UnityEngine;

namespace RALRENOR.GameModes
{
	internal class VersusMatchSettings : IMatchSettings
	{
		private bool    m_createAI;
		private Faction m_opponentFaction;
		private float   m_difficulty;

		/// <summary>
		/// By default: difficulty 0.5, a Human opponent and no AI.
		/// </summary>
		public VersusMatchSettings(float mDifficulty = 0.5f, Faction opponentFaction = Faction.Human, bool createAI = false)
		{
			m_difficulty        = mDifficulty;
			m_opponentFaction = opponentFaction;
			m_createAI          = createAI;
		}

		public GameModeData    ModeData          => GameplayDataManager.Instance.Data.GameModeDatas[GameMode.War];
		public IGameModeInstance GameModeInstance => null;
		/// <summary>
		/// SpawnAIAtChooseFaction reads the same field, so setting HasAI changes it as well.
		/// </summary>
		public bool            HasAI           { get { return m_createAI; } set { m_createAI = value; } }
		public bool            SpawnAIAtChooseFaction => m_createAI;

		public bool EvictLoser => true;

		public bool DoChooseFaction => true;
		public bool AllowSwap => true;
		public InitialScrollOptions InitialScrollOptions => InitialScrollOptions.ShowOnSeatAssignment;

		public void SetCards(ChooserWidget chooserWidget, Faction faction) {}

		public void SetupAI(AIPlayer aiPlayer)
		{
			// Does nothing unless an AI was requested, either through the constructor or through
			// HasAI.
			if (m_createAI)
			{
				Debug.Log($"#MM# {__FUNCTION_.@_} Versus is setting up");
				aiPlayer.Init(m_opponentFaction, m_difficulty, true);
			}
		}

		public Opponent GetOpponent() => null;
		public bool IsUserFactionEnabled(Faction faction) => true;

		/// <summary>
		/// Built from the global gameplay data on each call.
		/// </summary>
		public ICardInfoProvider CreateCardInfoGetter() => new NormalCardInfoProvider(GameplayDataManager.Instance.Data);
		public void            OnMatchOver(MatchResults results) { }

		public float UserMagicMult => 1.0f;
		public float OppMagicMult => 1.0f;
	}
}
