/*
 * Fixed settings for viewing units. They use War mode data, always report an AI, allow faction
 * choice and swapping, and show scrolling manually. There is no eviction, magic multipliers are
 * 1.0, and card, AI and match-over hooks do nothing.
 */
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using static RALRENOR.GameModes.Trials.TrialOpponents;

namespace RALRENOR.GameModes
{
	internal class UnitViewerMatchSettings : IMatchSettings
	{
		public GameModeData    ModeData          => GameplayDataManager.Instance.Data.GameModeDatas[GameMode.War];
		public IGameModeInstance GameModeInstance => null;
		/// <summary>
		/// The setter discards its value, so HasAI stays true.
		/// </summary>
		public bool            HasAI           { get { return true; } set { } }
		public bool            SpawnAIAtChooseFaction => false;
		public InitialScrollOptions InitialScrollOptions => InitialScrollOptions.ShowManually;
		public bool                 EvictLoser          => false;
		public bool                 DoChooseFaction   => true;
		public bool                 AllowSwap       => true;

		public void SetCards(ChooserWidget  chooserWidget, Faction faction) { }
		public void SetupAI(AIPlayer        aiPlayer) { }
		public Opponent        GetOpponent() => null;
		public bool            IsUserFactionEnabled(Faction faction) => true;
		public float           UserMagicMult => 1.0f;
		public float           OppMagicMult => 1.0f;
		/// <summary>
		/// Built with null data, unlike VersusMatchSettings, which passes the global gameplay data.
		/// </summary>
		public ICardInfoProvider CreateCardInfoGetter() => new NormalCardInfoProvider(null);
		public void            OnMatchOver(MatchResults results) { }
	}
}
