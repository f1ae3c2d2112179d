/*
 * Match settings for a practice game against a single AI opponent. The faction and difficulty
 * given to the constructor are applied when SetupAI initialises the AI player, and the mode data
 * is always the War entry. The yes/no options are fixed to true, no opponent or game mode instance
 * is given, and the user's magic multiplier is 1.
 */
using RALRENOR.AI;
using static RALRENOR.GameModes.Trials.TrialOpponents;
using UnityEngine;

namespace RALRENOR.GameModes
{
    public class PracticeMatchSettings : IMatchSettings, IDifficultyInfoProvider
    {
        public AIPlayer AIPlayer;

        private readonly Faction m_opponentFaction;
        private readonly float m_difficulty;

        public PracticeMatchSettings(Faction opponentFaction, float difficulty)
        {
            m_opponentFaction = opponentFaction;
            m_difficulty = difficulty;
        }

        public IGameModeInstance GameModeInstance { get { return null; } }

        public GameModeData ModeData { get { return GameplayDataManager.Instance.Data.GameModeDatas[GameMode.War]; } }

        public bool HasAI { get { return true; } set { throw new System.NotImplementedException(); } }

        public bool EvictLoser { get { return true; } }

        public bool DoChooseFaction { get { return true; } }

        public bool AllowSwap { get { return true; } }

        public bool SpawnAIAtChooseFaction { get { return true; } }

        public InitialScrollOptions InitialScrollOptions { get { return InitialScrollOptions.ShowOnSeatAssignment; } }

        public void SetCards(ChooserWidget chooserWidget, Faction faction)
        {
        }

        /// <summary>
        /// Must run before DifficultyList, Difficulty or OppMagicMult is read, because those
        /// dereference the stored AIPlayer.
        /// </summary>
        public void SetupAI(AIPlayer aiPlayer)
        {
            AIPlayer = aiPlayer;
            aiPlayer.Init(m_opponentFaction, m_difficulty, true);
        }

        public Opponent GetOpponent()
        {
            return null;
        }

        public bool IsUserFactionEnabled(Faction faction)
        {
            return true;
        }

        public ICardInfoProvider CreateCardInfoGetter()
        {
            return new PracticeCardInfoProvider(this, GameplayDataManager.Instance.Data);
        }

        public float UserMagicMult { get { return 1f; } }

        /// <summary>
        /// Opponent magic follows the AI's current dynamic skill level, not the difficulty passed
        /// to the constructor.
        /// </summary>
        public float OppMagicMult { get { return DifficultyList.GetDifficultyInfo(Difficulty).MagicMult; } }

        public void OnMatchOver(MatchResults results)
        {
        }

        public DifficultyList DifficultyList { get { return AIPlayer.DifficultyList; } }

        public float Difficulty { get { return AIPlayer.DynamicSkillLevel; } }
    }
}
