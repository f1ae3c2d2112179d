// J85 practice match settings (the AI's magic multiplier and card overrides by difficulty), J87 trials match settings (per-round decks, exclusions and locks, magic multipliers, "name cX rY hZ wW" card
// overrides through TheTrialsMatchSettings.CreateCardInfoGetter), J89 trials stars and progress
// (TheTrialsMatchSettings.OnMatchOver → CalculateStars → TheTrialsInstance.AddMatchResult, the best result kept,
// local and cloud progress merged by TheTrialsInstance.Merge, medals).
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;
using TrialMatchResult = RALRENOR.GameModes.Trials.MatchResult;

public class GameModeTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly TheTrialsData m_data;
    private readonly GameModeData m_war;
    private readonly TheTrialsInstance m_trials;

    public GameModeTests()
    {
        new TestArena(); // resets the engine; the GameManager whose RoundNumber picks the round
        ProgressSignIn.SignIn("trials-player"); // results send telemetry, which needs a signed-in player
        m_war = ScriptableObject.CreateInstance<GameModeData>();
        m_war.GameMode = GameMode.War;
        m_war.StarCondition = GameModeData.StarConditionE.StrongholdsDiff;
        m_war.StarConditionCount = new[] { 0, 2, 4 };
        var common = ScriptableObject.CreateInstance<CommonData>();
        common.EntityData = new List<ChooserWidgetElementData>();
        common.ExtraEntities = new List<RALRENOR.Entities.Entity>();
        common.CardToEntityMap = new List<EntityType>();
        common.AllCards = new List<ChooserWidgetElement>();
        common.GameModeDatas = new Dictionary<GameMode, GameModeData> { { GameMode.War, m_war } };
        Card(common, "Giant", 6, 2);
        Card(common, "Warrior", 2, 8);
        Card(common, "Wizard", 4, 4);
        var manager = new GameObject("GameplayDataManager");
        manager.SetActive(false);
        manager.AddComponent<GameplayDataManager>().Data = common;
        manager.SetActive(true);
        AIUtil.CommonData = common;

        m_data = ScriptableObject.CreateInstance<TheTrialsData>();
        var trial = new TrialData { GameMode = GameMode.War, StarsForMedal = new[] { 2, 4, 6 } };
        trial.Matches.Add(Match("first"));
        trial.Matches.Add(Match("second"));
        m_data.Trials = new List<TrialData> { trial };
        m_trials = new TheTrialsInstance(m_data);

        var profile = PlayerProfile.CreateNew();
        profile.LoadTelemetryData();
        profile.saveToFile("player.json");
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
    }

    public void Dispose()
    {
        m_dir.Dispose();
    }

    // ---- J87: trials match settings ----

    [Fact]
    public void RoundOverridesCostsCapsAndHealthPerSideAndLocksExcludedCards()
    {
        MatchData match = m_data.Trials[0].Matches[0];
        match.Rounds = new List<MatchData.RoundData>
        {
            new MatchData.RoundData
            {
                User = new MatchData.RoundData.PlayerData(Faction.Human, Cards("Giant c-2 r1 h50", "Warrior", "Wizard"), 1.5f, new List<CardName> { CardName.Wizard }),
                Opponent = new MatchData.RoundData.PlayerData(Faction.Undead, Cards("Giant c3 w2.5"), 2f),
            },
        };
        var settings = new TheTrialsMatchSettings(match);

        ICardInfoProvider cards = settings.CreateCardInfoGetter();

        Assert.IsType<WarGameMode>(settings.GameModeInstance);
        Assert.Equal(4f, cards.GetSpawnCost(CardName.Giant, false));
        Assert.Equal(9f, cards.GetSpawnCost(CardName.Giant, true));
        Assert.Equal(3, cards.GetMaxPopulation(CardName.Giant, false));
        Assert.Equal(50, cards.GetHealthDelta(CardName.Giant, false));
        Assert.Equal(0, cards.GetHealthDelta(CardName.Giant, true));
        Assert.Equal(2.5f, cards.GetWeightMult(CardName.Giant));
        Assert.Equal(2f, cards.GetSpawnCost(CardName.Warrior, true)); // no override: the card's own cost
        Assert.Equal(new[] { CardName.Giant, CardName.Warrior }, settings.RoundData.User.GetStartingDeck(Faction.Human).ToArray());
        Assert.True(settings.IsLocked(CardName.Wizard));
        Assert.False(settings.IsLocked(CardName.Giant));
        Assert.Equal(1.5f, settings.UserMagicMult);
        Assert.Equal(2f, settings.OppMagicMult);
        Assert.False(settings.DoChooseFaction);
        Assert.False(settings.IsUserFactionEnabled(Faction.Undead));
    }

    // ---- J85: practice ----

    [Fact]
    public void PracticeGivesTheAiItsDifficultysMagicAndCardOverridesOnly()
    {
        var easy = new DifficultyInfo { Difficulty = 0f };
        var hard = new DifficultyInfo { Difficulty = 1f, MagicMult = 1.5f, CardModifiers = new List<MatchData.RoundData.CardInfo> { new MatchData.RoundData.CardInfo("Giant c-2 r2 h30") } };
        var ai = new GameObject("AI");
        ai.SetActive(false);
        var aiPlayer = ai.AddComponent<AIPlayer>();
        aiPlayer.DifficultyList = ScriptableObject.CreateInstance<DifficultyList>();
        aiPlayer.DifficultyList.Infos = new[] { easy, hard };
        aiPlayer.DynamicSkillLevel = 1f;
        var settings = new PracticeMatchSettings(Faction.Undead, 1f) { AIPlayer = aiPlayer };

        ICardInfoProvider cards = settings.CreateCardInfoGetter();

        Assert.Equal(1.5f, settings.OppMagicMult);
        Assert.Equal(1f, settings.UserMagicMult);
        Assert.Same(m_war, settings.ModeData);
        Assert.Equal(4f, cards.GetSpawnCost(CardName.Giant, true));
        Assert.Equal(4, cards.GetMaxPopulation(CardName.Giant, true));
        Assert.Equal(30, cards.GetHealthDelta(CardName.Giant, true));
        Assert.Equal(6f, cards.GetSpawnCost(CardName.Giant, false));
        Assert.Equal(0, cards.GetHealthDelta(CardName.Giant, false));
        Assert.Equal(2f, cards.GetSpawnCost(CardName.Warrior, true));
    }

    // ---- J89: stars and progress ----

    [Fact]
    public void WinningAMatchRecordsItsStarsAndAWorseReplayKeepsTheBest()
    {
        MatchData first = m_data.Trials[0].Matches[0];
        var settings = new TheTrialsMatchSettings(first);

        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Win, 3, 0, 200f, 2));
        TrialInstance trial = m_trials.Trials[0];
        int starsAfterWin = trial.StarsEarned;
        MatchData nextAfterWin = trial.NextMatchData;
        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Win, 1, 1, 150f, 1));
        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Loss, 0, 4, 90f, 1));

        Assert.Equal(2, starsAfterWin);
        Assert.Same(m_data.Trials[0].Matches[1], nextAfterWin);
        TrialMatchResult kept = Assert.Single(trial.MatchResults);
        Assert.Equal(2, kept.Stars);
        Assert.Equal(3, kept.UserScore);
        Assert.Equal(2, m_trials.OldMatchResult.Stars);
        Assert.Equal(0, m_trials.NewMatchResult.Stars);
        Assert.Equal(0, trial.EarnedMedalIndex);
        Assert.Equal(3, PlayerProfile.CurrentPlayer.Telemetry.spwar1sa[0].M);
    }

    [Fact]
    public void StarsFollowTheModesConditionFromThreeDownToOne()
    {
        var lost = ScriptableObject.CreateInstance<GameModeData>();
        lost.StarCondition = GameModeData.StarConditionE.StrongholdsLost;
        lost.StarConditionCount = new[] { 3, 1, 0 };
        var round = ScriptableObject.CreateInstance<GameModeData>();
        round.StarCondition = GameModeData.StarConditionE.Round;
        round.StarConditionCount = new[] { 5, 3, 1 };

        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(m_war, 5, 1, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(m_war, 3, 1, 0));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(m_war, 1, 1, 0));
        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(lost, 5, 0, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(lost, 5, 1, 0));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(lost, 5, 3, 0));
        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 2));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 4));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 9)); // past every goal: still a win
    }

    [Fact]
    public void LocalAndCloudProgressMergeKeepingTheBestOfEachMatch()
    {
        var local = new TheTrialsInstance(m_data);
        local.Trials[0].MatchResults.Add(new TrialMatchResult(null, 2, 1, 1, 300f));
        local.Trials[0].MatchResults.Add(new TrialMatchResult(null, 1, 0, 1, 200f));
        var cloud = new TheTrialsInstance(m_data);
        cloud.Trials[0].Seen = true;
        cloud.Trials[0].MatchResults.Add(new TrialMatchResult(null, 2, 0, 1, 400f));

        TheTrialsInstance merged = TheTrialsInstance.Merge(local, cloud, m_data);

        TrialInstance trial = merged.Trials[0];
        Assert.True(trial.Seen);
        Assert.Equal(2, trial.MatchResults.Count);
        Assert.Equal(new[] { 2, 0 }, trial.MatchResults[0].Score); // same towers taken: fewer lost
        Assert.Equal(300, trial.MatchResults[0].T);
        Assert.Same(m_data.Trials[0].Matches[0], trial.MatchResults[0].MatchData);
        Assert.Equal(1, trial.MatchResults[1].Stars);
        Assert.Equal(2, trial.NextMatchIndex);
        Assert.True(trial.TrialComplete);
    }

    // ---- helpers ----

    private static void Card(CommonData common, string name, int cost, int population)
    {
        var data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        data.GoogleSheetsName = name;
        data.SpawnCost = cost;
        data.MaxPopulation = population;
        data.EntityPrefabs = new NetEntity[0];
        var element = new GameObject(name).AddComponent<ChooserWidgetElement>();
        element.Data = data;
        common.EntityData.Add(data);
        common.AllCards.Add(element);
    }

    private static Dictionary<CardName, MatchData.RoundData.CardInfo> Cards(params string[] lines)
    {
        var map = new Dictionary<CardName, MatchData.RoundData.CardInfo>();
        foreach (string line in lines)
        {
            var info = new MatchData.RoundData.CardInfo(line);
            map[info.Card] = info;
        }
        return map;
    }

    private static MatchData Match(string name)
    {
        return new MatchData
        {
            Name = name,
            ShieldedTowers = new int[0],
            Rounds = new List<MatchData.RoundData>
            {
                new MatchData.RoundData
                {
                    User = new MatchData.RoundData.PlayerData(Faction.Human, Cards(), 1f),
                    Opponent = new MatchData.RoundData.PlayerData(Faction.Undead, Cards(), 1f),
                },
            },
        };
    }
}
