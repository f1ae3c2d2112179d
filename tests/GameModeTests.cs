// Practice match settings (the AI's magic multiplier and card overrides by difficulty), trials stars and
// progress (TheTrialsMatchSettings.OnMatchOver → CalculateStars → TheTrialsInstance.AddMatchResult, the best result
// kept, local and cloud progress merged by TheTrialsInstance.Merge, medals), on the start's scene: the shipped trials
// and game modes' data, the cards of the decks. (A trial match by its settings: TrialVariantTests.)
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using UnityEngine;
using Xunit;
using TrialMatchResult = RALRENOR.GameModes.Trials.MatchResult;

/// <summary>
/// Each test boots to the main menu and takes the shipped trials data, the War mode's data and the
/// trials progress singleton.
/// </summary>
public class GameModeTests : IDisposable
{
    private readonly CleanBoot m_boot = new CleanBoot();
    private readonly TheTrialsData m_data;
    private readonly GameModeData m_war;
    private readonly TheTrialsInstance m_trials;

    public GameModeTests()
    {
        m_boot.ReturningPlayerToMainMenu();
        m_data = Scene.TrialsData;
        m_war = GameplayDataManager.Instance.Data.GetGameModeData(GameMode.War);
        m_trials = TheTrialsInstance.Instance;
    }

    public void Dispose()
    {
        // Tears down what CleanBoot set up, so the singletons do not leak into the next test.
        m_boot.Dispose();
    }

    // ---- practice ----

    [Fact]
    public void PracticeGivesTheAiItsDifficultysMagicAndCardOverridesOnly()
    {
        var easy = new DifficultyInfo { Difficulty = 0f };
        // Only the hard entry carries a magic multiplier and a Giant override. The asserts show
        // the override takes the opponent's Giant from cost 6 to 4 and population 4, with 30 extra
        // health.
        var hard = new DifficultyInfo { Difficulty = 1f, MagicMult = 1.5f, CardModifiers = new List<MatchData.RoundData.CardInfo> { new MatchData.RoundData.CardInfo("Giant c-2 r2 h30") } };
        var ai = new GameObject("AI");
        // The AI stays inactive so its Awake does not run before the difficulty list is assigned.
        ai.SetActive(false);
        var aiPlayer = ai.AddComponent<AIPlayer>();
        aiPlayer.DifficultyList = ScriptableObject.CreateInstance<DifficultyList>();
        aiPlayer.DifficultyList.Infos = new[] { easy, hard };
        // With skill level 1 the asserts show the hard entry being applied.
        aiPlayer.DynamicSkillLevel = 1f;
        var settings = new PracticeMatchSettings(Faction.Undead, 1f) { AIPlayer = aiPlayer };

        // The boolean argument selects the side: true gets the AI's overrides and false the plain
        // stats.
        ICardInfoProvider cards = settings.CreateCardInfoGetter();

        Assert.Equal(1.5f, settings.OppMagicMult);
        Assert.Equal(1f, settings.UserMagicMult);
        Assert.Same(m_war, settings.ModeData);
        Assert.Equal(4f, cards.GetSpawnCost(CardName.Giant, true));
        Assert.Equal(4, cards.GetMaxPopulation(CardName.Giant, true));
        Assert.Equal(30, cards.GetHealthDelta(CardName.Giant, true));
        Assert.Equal(6f, cards.GetSpawnCost(CardName.Giant, false));
        Assert.Equal(0, cards.GetHealthDelta(CardName.Giant, false));
        // The overrides are per card: the Warrior keeps its plain cost of 2.
        Assert.Equal(2f, cards.GetSpawnCost(CardName.Warrior, true));
    }

    // ---- stars and progress ----

    [Fact]
    public void WinningAMatchRecordsItsStarsAndAWorseReplayKeepsTheBest()
    {
        MatchData first = m_data.Trials[0].Matches[0];
        var settings = new TheTrialsMatchSettings(first);

        // This win earns 2 stars and moves the trial on to its second match.
        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Win, 1, 0, 200f, 2));
        TrialInstance trial = m_trials.Trials[0];
        int starsAfterWin = trial.StarsEarned;
        MatchData nextAfterWin = trial.NextMatchData;
        // The two replays that follow are worse: one win with fewer stars and one loss.
        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Win, 1, 1, 150f, 1));
        settings.OnMatchOver(new MatchResults(RALRENOR.MatchResult.Loss, 0, 4, 90f, 1));

        Assert.Equal(2, starsAfterWin);
        Assert.Same(m_data.Trials[0].Matches[1], nextAfterWin);
        // Only one result is kept for the match, and it is the 2-star win, not a later replay.
        TrialMatchResult kept = Assert.Single(trial.MatchResults);
        Assert.Equal(2, kept.Stars);
        Assert.Equal(1, kept.UserScore);
        Assert.Equal(2, m_trials.OldMatchResult.Stars);
        // The loss is the newest result, with 0 stars, while the old result still holds the kept 2
        // stars.
        Assert.Equal(0, m_trials.NewMatchResult.Stars);
        Assert.Equal(0, trial.EarnedMedalIndex);
        // After the three OnMatchOver calls the telemetry's spwar1sa[0].M reads 3.
        Assert.Equal(3, PlayerProfile.CurrentPlayer.Telemetry.spwar1sa[0].M);
    }

    [Fact]
    public void StarsFollowTheModesConditionFromThreeDownToOne()
    {
        var lost = ScriptableObject.CreateInstance<GameModeData>();
        lost.StarCondition = GameModeData.StarConditionE.StrongholdsLost;
        // Worked against the asserts: 0 strongholds lost gives 3 stars, 1 lost gives 2 and 3 lost
        // gives 1.
        lost.StarConditionCount = new[] { 3, 1, 0 };
        GameModeData round = GameplayDataManager.Instance.Data.GetGameModeData(GameMode.OrderlyDestruction);

        // War takes its stars from the second and third arguments: (5, 1) gives 3 stars, (3, 2)
        // gives 2 and (1, 1) gives 1.
        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(m_war, 5, 1, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(m_war, 3, 2, 0));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(m_war, 1, 1, 0));
        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(lost, 5, 0, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(lost, 5, 1, 0));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(lost, 5, 3, 0));
        // OrderlyDestruction reads the fourth argument instead: 0 gives 3 stars, 1 gives 2 and 2
        // or more gives 1.
        Assert.Equal(3, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 0));
        Assert.Equal(2, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 1));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 2));
        Assert.Equal(1, TheTrialsMatchSettings.CalculateStars(round, 5, 0, 9)); // past every goal: still a win
    }

    [Fact]
    public void LocalAndCloudProgressMergeKeepingTheBestOfEachMatch()
    {
        var local = new TheTrialsInstance(m_data);
        // The local side has two results for the first trial. Their match data is null, so Merge
        // has to supply it.
        local.Trials[0].MatchResults.Add(new TrialMatchResult(null, 2, 1, 1, 300f));
        local.Trials[0].MatchResults.Add(new TrialMatchResult(null, 1, 0, 1, 200f));
        var cloud = new TheTrialsInstance(m_data);
        cloud.Trials[0].Seen = true;
        // The cloud side has the first match with the same 2 taken but 0 lost, and it alone marks
        // the trial as seen.
        cloud.Trials[0].MatchResults.Add(new TrialMatchResult(null, 2, 0, 1, 400f));

        TheTrialsInstance merged = TheTrialsInstance.Merge(local, cloud, m_data);

        TrialInstance trial = merged.Trials[0];
        Assert.True(trial.Seen);
        Assert.Equal(2, trial.MatchResults.Count);
        // The merged score comes from the cloud side, while the time of 300 comes from the local
        // result.
        Assert.Equal(new[] { 2, 0 }, trial.MatchResults[0].Score); // same towers taken: fewer lost
        Assert.Equal(300, trial.MatchResults[0].T);
        Assert.Same(m_data.Trials[0].Matches[0], trial.MatchResults[0].MatchData);
        Assert.Equal(1, trial.MatchResults[1].Stars);
        // With both results present, the trial reports next index 2 and is complete.
        Assert.Equal(2, trial.NextMatchIndex);
        Assert.True(trial.TrialComplete);
    }
}
