// Trials played on the start's scene from the shipped trials data (start/Trials.cs, TheTrialsData.json), on the Human
// table: Single Player → Trials → a trial's Play → its hub (description, match grid, the match's page) → match 1
// → Play. The match by the trial's settings (the faction choice, the hand's cards without the excluded ones, the
// AI's deck and difficulty, magic multipliers, "name cX rY hZ wW" card overrides); Orderly Destruction (the next
// stronghold shielded until the one before falls, numbers on the strongholds) and Kill the King (the hidden king
// revealed when damaged, fleeing at round end); a restart replays the trial; the stars recorded and saved in
// the profile's file, the results' trial panel, and the hub's match grid showing them.
using System;
using System.IO;
using System.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TrialVariantTests : IDisposable
{
    private readonly CleanBoot m_boot = new CleanBoot();

    public void Dispose()
    {
        m_boot.Dispose();
    }

    [Fact]
    public void AMatchPlaysByItsTrialsSettingsAndItsStarsAreRecordedSavedAndShown()
    {
        GameManager game = ToTrialMatch(3); // Kill the King 1
        var choose = UnityEngine.Object.FindObjectOfType<ChooseFactionController>();
        // Read before the click: Kill the King 1 leaves all three factions open.
        bool allFactions = choose.HumanButton.interactable && choose.UndeadButton.interactable && choose.DemonButton.interactable;
        InputLines.Run("click HumanFactionButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 1200);
        var settings = (TheTrialsMatchSettings)game.MatchSettings;
        var ai = UnityEngine.Object.FindObjectOfType<AIPlayer>();
        var room = ActiveRoomState.Instance;

        Assert.True(allFactions);
        Assert.Equal(new[] { CardName.Cannon, CardName.Spikes, CardName.Giant, CardName.Warrior, CardName.FireFromSky },
            UnityEngine.Object.FindObjectOfType<ChooserWidget>().PlayerDeck.GetAllCards().Select(c => c.Data.CardName));
        // Wizard is left out of the hand and locked in the match settings.
        Assert.True(settings.IsLocked(CardName.Wizard));
        Assert.Equal(Faction.Human, ai.Faction);
        Assert.Equal(new[] { CardName.Warrior, CardName.Wizard }, ai.Cards.Select(c => c.CardName));
        Assert.Equal(0f, ai.DynamicSkillLevel);
        Assert.Equal(8f, ai.DifficultyInfo.MaxTimeBeforeSpawning);
        Assert.Equal(3f, room.GetSpawnCost(CardName.Giant, false));
        Assert.Equal(6f, room.GetSpawnCost(CardName.Giant, true));
        Assert.Equal(100, room.GetHealthDelta(CardName.Giant, false));
        Assert.Equal(14, room.GetMaxPopulation(CardName.Warrior, true));
        Assert.Equal(2f, room.GetWeightMult(CardName.Wizard));

        InputLines.Run("click ReadyButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 600);
        Engine.RunFrames(5);
        // The player's fill rate over the AI's. The trial's multipliers make it 2 / 0.8 = 2.5.
        float magicRates = Player.LocalPlayer.God.MagicFillRate / ai.MagicFillRate;
        var mode = (KillTheKingGameMode)game.GameModeInstance;
        FlagTower king = EnemyStrongholds()[0];
        bool shownBeforeDamage = mode.DoesTowerHaveTheKing(king);
        // Three quarters of full health: enough to reveal the king, not enough to destroy the
        // stronghold.
        Damage(king, 0.75f);
        Engine.RunFrames(5);
        bool shownWhenDamaged = mode.DoesTowerHaveTheKing(king);
        // Twice full health destroys it. With the king inside, seat 0 wins.
        Damage(king, 2f);
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.Results, 300);
        TrialRewardPanel panel = null;
        // The panel can appear before its star count is filled in, so both are polled.
        CleanBoot.RunUntil(() => (panel = UnityEngine.Object.FindObjectOfType<TrialRewardPanel>()) != null && panel.MedalPanel.StarCount.text == "3/6", 1500);

        Assert.Equal(2f / 0.8f, magicRates, 3);
        Assert.False(shownBeforeDamage);
        Assert.True(shownWhenDamaged);
        Assert.Equal(0, game.GetWinnerSeatNumber());
        Assert.Equal(3, TheTrialsInstance.Instance.CurrentTrial.MatchResults.Single().Stars);
        Assert.Equal(3, panel.Stars.Count(star => star.color == Color.red));
        Assert.Equal("3/6", panel.MedalPanel.StarCount.text);

        CleanBoot.RunUntil(() => game.GameState == GameManager.State.TheTrialsChooseMatch, 3000);
        Engine.RunFrames(5);
        TheTrialsMatchInfoButton[] grid = UnityEngine.Object.FindObjectsOfType<TheTrialsMatchInfoButton>().OrderBy(b => b.Index).ToArray();
        Assert.Equal(2, grid.Length);
        Assert.True(grid[0].Score.gameObject.activeSelf);
        Assert.Equal(3, grid[0].Stars.Count(star => star.transform.GetChild(0).GetComponent<Graphic>().color == Color.red));
        Assert.False(grid[1].GetComponentInChildren<Button>().interactable); // match 2 opens at level 3
        // Read back from player.json, so the stars are checked as saved to disk, not only as held
        // in memory.
        TheTrialsInstance saved = PlayerProfile.LoadFromFile(Path.Combine(m_boot.DataPath, "player.json")).LoadTrialsSettings();
        Assert.Equal(3, saved.Trials.Single(t => t.TrialData.DevTitle == "Kill the King 1").StarsEarned);
    }

    [Fact]
    public void OrderlyDestructionShieldsTheNextStrongholdUntilTheOneBeforeFalls()
    {
        GameManager game = ToTrialMatch(2); // Orderly Destruction 1
        bool factionChoice = UnityEngine.Object.FindObjectOfType<ChooseFactionController>() != null;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 1200);
        InputLines.Run("click ReadyButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 600);
        Engine.RunFrames(5);
        var mode = (OrderlyDestructionGameMode)game.GameModeInstance;
        FlagTower[] towers = EnemyStrongholds();
        // In EnemyStrongholds order, towers[1] is the second stronghold, shielded and untargetable
        // while towers[0] stands.
        bool secondShielded = towers[1].Modifiers.Invulnerable && !towers[1].Modifiers.Targetable;
        Damage(towers[1], 2f);
        // It is invulnerable, so twice its full health leaves it standing.
        bool secondStands = !towers[1].IsDestroyed();
        Damage(towers[0], 2f);
        Engine.RunFrames(5);
        bool secondOpen = towers[1].Modifiers.Targetable && !towers[1].Modifiers.Invulnerable;
        // The loop starts at 1 because towers[0] is already down. Each fall opens the next
        // stronghold.
        for (int next = 1; next < towers.Length; next++)
        {
            Damage(towers[next], 2f);
            Engine.RunFrames(5);
        }
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.Results, 300);

        Assert.False(factionChoice); // the trial locks the player's roster: it begins at once
        Assert.Equal(Faction.Human, Player.LocalPlayer.God.Faction);
        Assert.Equal(new[] { 1, 2, 3, 4 }, towers.Select(mode.GetTowerOrderlyDestructionNumber));
        Assert.True(secondShielded);
        Assert.True(secondStands);
        Assert.True(secondOpen);
        Assert.Equal(0, game.GetWinnerSeatNumber());
        Assert.Equal(3, TheTrialsInstance.Instance.CurrentTrial.MatchResults.Single().Stars); // won in the first round
    }

    [Fact]
    public void TheKingFleesADamagedStrongholdAtRoundEndAndARestartReplaysTheTrial()
    {
        GameManager game = ToTrialMatch(3); // Kill the King 1
        InputLines.Run("click HumanFactionButton");
        // Short preparation and war times, so the round ends after a few seconds of play.
        game.PrepareForWarTime = 1f;
        game.WarTime = 2f;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 1200);
        var mode = (KillTheKingGameMode)game.GameModeInstance;
        FlagTower[] towers = EnemyStrongholds();
        // Damaged but left standing, so the king leaves it at round end.
        Damage(towers[0], 0.75f);
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.RoundOver, 300);
        bool fledFromFirst = !mode.DoesTowerHaveTheKing(towers[0]) && mode.DoesTowerNotHaveTheKing(towers[0]);
        // At most 20 tries of 30 frames each, until the next round's war begins.
        for (int wait = 0; wait < 20 && game.GameState != GameManager.State.War; wait++)
        {
            InputLines.Run("click BeginNextRoundButton");
            InputLines.Run("wait 30");
        }
        Damage(towers[0], 2f);
        Engine.RunFrames(5);
        GameManager.State afterEmptyStronghold = game.GameState;

        game.RequestLeaveGame(Player.LocalPlayer.God, GameManager.LeaveReason.Restart);
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.ChangingArenas, 300);
        GameManager.State reloading = game.GameState;
        // Read while the arena reloads: the round and seat 0's score are already back to 0.
        int round = game.RoundNumber;
        int score = game.GetScoreForSeat(0);
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.WaitingForFactionChoices, 600); // the trial's arena reloaded
        InputLines.Run("wait 60");
        InputLines.Run("click HumanFactionButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 1200);

        Assert.True(fledFromFirst);
        Assert.Equal(GameManager.State.War, afterEmptyStronghold); // the king had left it: no win
        Assert.Equal(GameManager.State.ChangingArenas, reloading); // the trial's arena reloads for the replay
        Assert.Equal(0, round);
        Assert.Equal(0, score);
        Assert.Same(game, GameManager.Instance); // the room's GameManager replays the trial on the reloaded table
        Assert.Equal(GameManager.State.War, game.GameState);
        Assert.Equal(0, game.RoundNumber);
        Assert.NotSame(mode, game.GameModeInstance);
        Assert.Equal(4, EnemyStrongholds().Count(tower => !tower.IsDestroyed()));
        Assert.Empty(TheTrialsInstance.Instance.CurrentTrial.MatchResults.Where(r => r.IsWin));
    }

    // A returning player: Single Player → Trials → Play on the list's row-th open trial → its hub: Next, match 1 → Play;
    // returns when the match waits for the faction choices.
    private GameManager ToTrialMatch(int row)
    {
        m_boot.ReturningPlayerToMainMenu();
        InputLines.Run("wait 100");
        InputLines.Run("click SinglePlayerButton");
        InputLines.Run("wait 60");
        InputLines.Run("click TrialsButton");
        InputLines.Run("wait 60");
        InputLines.Run("click PlayTrialButton " + row);
        CleanBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<TrialDescriptionController>() != null, 1200);
        InputLines.Run("wait 60");
        InputLines.Run("click TrialNextButton");
        InputLines.Run("wait 60");
        InputLines.Run("click MatchButton");
        InputLines.Run("wait 60");
        InputLines.Run("click MatchPlayButton");
        CleanBoot.RunUntil(() => GameManager.Instance.GameState == GameManager.State.WaitingForFactionChoices, 600);
        InputLines.Run("wait 60");
        return GameManager.Instance;
    }

    // The local player's damage to a tower: a part of its full health.
    private static void Damage(Tower tower, float part)
    {
        // A part above 1 deals more than the tower's full health. A part of 0.75 leaves a quarter
        // of it.
        tower.TakeDamage(Player.LocalPlayer.God, Vector3.zero, tower.CurrentBattleStats.MaxHealth * part, false);
    }

    // The AI's flag towers in the order the trial numbers them (EnemyTowerTracker: x * 1.1 + z).
    private static FlagTower[] EnemyStrongholds()
    {
        return UnityEngine.Object.FindObjectsOfType<FlagTower>().Where(tower => tower.OwnerGod == EnemyTowerTracker.AiInstance)
            .OrderBy(tower => tower.Position.x * 1.1f + tower.Position.z).ToArray();
    }
}
