// A practice match against the AI as the start builds it (Scene.Build, Arena.cs), through Single Player → Practice →
// Create into the offline match: the AI god casts cards in PrepareForWar and in War; a fallen flag tower
// scores, its mana flies to the owner's god, and the match ends with the winner and the XP the results page awards;
// taking all four of the AI's ends it at once; a tie after the last round goes to sudden
// death, where the first flag tower to fall decides the match; on the table the practice setup chose, a tower tracker
// moves the camera to its tower, Escape pauses the match, a forfeit ends it, and the pause scroll's
// Quit goes back to the realm, where a second match starts on another table.
using System;
using System.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.UI.Controllers;
using RALRENOR.Units;
using UnityEngine;
using Xunit;

public class PracticeMatchTests : IDisposable
{
    private readonly CleanBoot m_boot = new CleanBoot();
    private GameState m_root;

    public void Dispose()
    {
        m_boot.Dispose();
    }

    [Fact]
    public void TheAiGodCastsCardsInPrepareForWarAndInWar()
    {
        ToPracticeMatch();
        var game = GameManager.Instance;

        // The AI brain thinks on its own thread: the frames here leave it the few milliseconds a frame of the game
        // would, so that a busy machine's frame loop doesn't outrun it.
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 600);
        // Frames with no cast yet sleep 5 ms each for the AI thread. The loop also stops if the
        // phase ends without a cast, and the asserts catch that.
        CleanBoot.RunUntil(() => Paced(AiCasts() > 0 || game.GameState != GameManager.State.PrepareForWar), 900);
        int castInPrepare = AiCasts();
        InputLines.Run("click ReadyButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 600);
        CleanBoot.RunUntil(() => Paced(AiCasts() > castInPrepare || game.GameState != GameManager.State.War), 900);

        Assert.True(castInPrepare > 0);
        Assert.Equal(GameManager.State.War, game.GameState);
        Assert.True(AiCasts() > castInPrepare);
    }

    [Fact]
    public void AFallenFlagTowerScoresAndTheMatchEndsWithTheWinnerAndTheXpTheResultsAward()
    {
        ToPracticeMatch();
        // Short phases let the three rounds pass within PlayRounds' frame cap.
        var game = ShortRounds();
        int xpBefore = PlayerProfile.CurrentPlayer.DivinityPoints;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 1200);

        // The 1000 damage is expected to bring the tower down at once. Five frames later the score
        // and the flying mana show it.
        FlagTowerOf(1).TakeDamage(Player.LocalPlayer.God, Vector3.zero, 1000f, false, 0f, 0f, EntityType.Warrior);
        Engine.RunFrames(5);
        Assert.Equal(1, game.GetScoreForSeat(0));
        Assert.Equal(0, game.GetScoreForSeat(1));
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<LootShooter>());   // the fallen tower's mana flying to its god

        PlayRounds(game, GameManager.State.Results);
        Assert.Equal(0, game.GetWinnerSeatNumber());
        Assert.True(game.GetWinner().IsLocalPlayer());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<EndOfMatchController>());
        Assert.Equal(xpBefore + 150 + 30 + 30, PlayerProfile.CurrentPlayer.DivinityPoints); // played, one tower of four, the win
    }

    // The table's four flag towers a side, as the game's rules count them: the HUD shows four trackers a seat, and
    // taking all four of the AI's ends the match at once, a domination on the results, with the towers' XP cap.
    [Fact]
    public void TakingAllFourOfTheAisFlagTowersEndsTheMatchAsADominationWithTheTowersXpCap()
    {
        ToPracticeMatch();
        var game = GameManager.Instance;
        int xpBefore = PlayerProfile.CurrentPlayer.DivinityPoints;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 1200);
        var hud = HUDController.Instance;
        // Counted before any tower falls, so every tracker should still be active: four a seat.
        int trackers = hud.Seat0Towers.Count(t => t.gameObject.activeSelf) + hud.Seat1Towers.Count(t => t.gameObject.activeSelf);

        for (int tower = 0; tower < 4; tower++)
        {
            // FlagTowerOf picks a standing tower each time, so the four hits fall on four
            // different towers.
            FlagTowerOf(1).TakeDamage(Player.LocalPlayer.God, Vector3.zero, 1000f, false, 0f, 0f, EntityType.Warrior);
            Engine.RunFrames(5);
        }
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.Results, 120);

        Assert.Equal(8, trackers);
        Assert.Equal(GameManager.State.Results, game.GameState);
        // Round 0 shows the match ended during the first round, not after the last.
        Assert.Equal(0, game.RoundNumber);
        Assert.Equal("MNU_WinDomination", UnityEngine.Object.FindObjectOfType<EndOfMatchController>().HeaderText.GetComponent<I2.Loc.Localize>().Term);
        Assert.Equal(1, PlayerProfile.CurrentPlayer.Level); // 150 + 120 + 30: the 300 that level 1 takes
        Assert.Equal(xpBefore + 150 + 120 + 30 - 300, PlayerProfile.CurrentPlayer.DivinityPoints);
    }

    [Fact]
    public void ATieAfterTheLastRoundGoesToSuddenDeathWhereTheFirstFlagTowerToFallDecides()
    {
        ToPracticeMatch();
        var game = ShortRounds();

        // No tower is touched, so the rounds end 0 to 0.
        PlayRounds(game, GameManager.State.SuddenDeath);
        Assert.Equal(game.NumberOfRounds, game.RoundNumber);
        Assert.Equal(0, game.GetScoreForSeat(0) + game.GetScoreForSeat(1));
        // The match stays in sudden death for sixty frames while no tower is down.
        Engine.RunFrames(60);
        Assert.Equal(GameManager.State.SuddenDeath, game.GameState);

        // The opponent takes down the local player's tower, so seat 1 wins.
        FlagTowerOf(0).TakeDamage(Player.LocalPlayer.God.GetOpponent(), Vector3.zero, 1000f, false, 0f, 0f, EntityType.Warrior);
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.Results, 120);
        Assert.Equal(GameManager.State.Results, game.GameState);
        Assert.Equal(1, game.GetWinnerSeatNumber());
    }

    // Playing a card at the cursor and the unit goals: Warriors the local player casts at war (key 5, the mouse on its side of the table,
    // click) walk to the AI's side and damage its towers.
    [Fact]
    public void WarriorsCastFromTheHandWalkToTheEnemysTowersAndDamageThem()
    {
        ToPracticeMatch("EasyButton");
        var game = GameManager.Instance;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 600);
        InputLines.Run("click ReadyButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.War, 600);
        // Each enemy tower's health is snapshotted, so any later drop counts as damage.
        var enemyTowers = UnityEngine.Object.FindObjectsOfType<Tower>().Where(tower => tower.OwnerGod.SeatNumber == 1).ToDictionary(tower => tower, tower => tower.GetHealth());
        InputLines.Run("wait 60");
        InputLines.Run("key 5");

        InputLines.Run("mouse 900 217");
        InputLines.Run("click");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Warrior>(), warrior => warrior.OwnerGod.SeatNumber == 0);

        Func<bool> damaged = () => enemyTowers.Any(pair => pair.Key.GetHealth() < pair.Value);
        // Up to eleven more casts follow, at x 1000, 1100, 900 and round again (cast % 3 * 100).
        // Each waits up to 250 frames first, and the loop stops as soon as a tower is hit or War
        // ends.
        for (int cast = 1; cast < 12 && !damaged() && game.GameState == GameManager.State.War; cast++)
        {
            CleanBoot.RunUntil(damaged, 250);
            InputLines.Run("mouse " + (900 + cast % 3 * 100) + " 217");
            InputLines.Run("click");
        }
        CleanBoot.RunUntil(damaged, 250);
        Assert.True(damaged());
    }

    // The Undead table as the practice setup chose it; the tower tracker's click, the pause that stops the match's time,
    // the forfeit and its results, the realm again, and a second practice on the Demon table.
    [Fact]
    public void PracticeOnTheChosenTablePausesForfeitsAndReturnsToTheRealmForASecondMatch()
    {
        ToPracticeMatch("MediumButton", "Undead", "Demon");
        var game = GameManager.Instance;
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 600);
        string table = UnityEngine.Object.FindObjectOfType<RALRENOR.Maps.Map>().name;
        Faction faction = Player.LocalPlayer.God.Faction;
        // The region with HUD index 0 on the opponent's seat is where the Seat1Tower0 tracker is
        // expected to move the camera.
        Region towerRegion = Player.LocalPlayer.God.GetOpponent().Seat.Regions.First(region => region.HUDIndex == 0);
        InputLines.Run("click Seat1Tower0");
        InputLines.Run("wait 150");
        Vector3 camera = BootstrapMainUI.Instance.CameraRig.transform.position;
        Vector3 view = towerRegion.BlueCameraPosition.transform.position;

        InputLines.Run("key Escape");
        InputLines.Run("wait 60");
        // The pause is read through the time scale, which is expected to be 0 while paused.
        float pausedTime = Time.timeScale;
        // Forfeiting hands the match to the AI in seat 1.
        InputLines.Run("click ForfeitButton");
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.Results, 300);
        GameManager.State results = game.GameState;
        int winner = game.GetWinnerSeatNumber();
        // After the results the match returns to choosing factions. Escape there opens the pause
        // scroll with Quit.
        CleanBoot.RunUntil(() => game.GameState == GameManager.State.WaitingForFactionChoices, 1500); // the results shown
        InputLines.Run("key Escape");
        InputLines.Run("wait 60");
        InputLines.Run("click QuitRoomButton");
        CleanBoot.RunUntil(() => Program.StatePath(m_root) == "InRealmState/MainMenuState", 1000);
        string realm = Program.StatePath(m_root);
        InputLines.Run("wait 300"); // the camera flies in and the menu scroll opens
        // Already in the realm, so there is no second boot.
        ToPracticeMatch("MediumButton", "Demon", "Human", false);
        CleanBoot.RunUntil(() => GameManager.Instance.GameState == GameManager.State.PrepareForWar, 600);

        Assert.Equal("UndeadTable", table);
        Assert.Equal(Faction.Demon, faction);
        // Only x and z are compared: the rig is expected over the view, not at its height.
        Assert.True(new Vector2(view.x - camera.x, view.z - camera.z).magnitude < 0.5f, camera + " vs " + view); // over the tower's view
        Assert.Equal(0f, pausedTime);
        Assert.Equal(GameManager.State.Results, results);
        Assert.Equal(1, winner);
        Assert.Equal("InRealmState/MainMenuState", realm);
        Assert.Equal("DemonTable", UnityEngine.Object.FindObjectOfType<RALRENOR.Maps.Map>().name);
        Assert.Equal(GameManager.State.PrepareForWar, GameManager.Instance.GameState);
        Assert.Equal(Faction.Human, Player.LocalPlayer.God.Faction);
    }

    // The match's phases shortened so that its three rounds pass in a few seconds.
    private static GameManager ShortRounds()
    {
        var game = GameManager.Instance;
        game.PrepareForWarTime = 1f;
        game.WarTime = 2f;
        return game;
    }

    // Plays on as the local player does (Ready in each prepare, Begin Next Round after each round) until the state.
    private static void PlayRounds(GameManager game, GameManager.State until)
    {
        // Clicks go out only every 30 frames so the presses are spaced apart. 6000 frames cap the
        // loop, and the assert below fails if the state never came.
        for (int frame = 0; frame < 6000 && game.GameState != until; frame++)
        {
            if (frame % 30 == 0 && game.GameState == GameManager.State.PrepareForWar)
                InputLines.Run("click ReadyButton");
            if (frame % 30 == 0 && game.GameState == GameManager.State.RoundOver)
                InputLines.Run("click BeginNextRoundButton");
            Engine.Step();
        }
        Assert.Equal(until, game.GameState);
    }

    // One of the seat's flag towers, standing.
    private static FlagTower FlagTowerOf(int seat)
    {
        return UnityEngine.Object.FindObjectsOfType<FlagTower>().First(tower => tower.OwnerGod.SeatNumber == seat && !tower.IsDestroyed());
    }

    // The cards the AI god has cast so far (its card instances' uses).
    private static int AiCasts()
    {
        var ai = UnityEngine.Object.FindObjectOfType<AIPlayer>();
        // Zero until the AI player and its cards exist.
        if (ai == null || ai.Cards == null)
            return 0;
        // Cards without an instance count as no casts.
        return ai.Cards.Sum(card => ai.GetCardInstanceList().GetCardInstance(card) != null ? ai.GetCardInstanceList().GetCardInstance(card).NumUses : 0);
    }

    // A frame's worth of the game's time for the AI's thread, then the condition.
    private static bool Paced(bool done)
    {
        // Sleeps only while still waiting, so a met condition costs no extra time.
        System.Threading.Thread.Sleep(done ? 0 : 5);
        return done;
    }

    // A returning user boots offline to the main menu (unless already there), then Single Player → Practice (the
    // map, a Human opponent, medium unless another difficulty is given) → Create, and picks a faction at the seat's
    // scroll (Human unless another is given).
    private void ToPracticeMatch(string difficulty = "MediumButton", string map = "Human", string faction = "Human", bool boot = true)
    {
        if (boot)
            m_root = m_boot.ReturningPlayerToMainMenu();
        InputLines.Run("wait 100");
        InputLines.Run("click SinglePlayerButton");
        InputLines.Run("wait 60");
        InputLines.Run("click PracticeButton");
        InputLines.Run("wait 60");
        InputLines.Run("click " + map + "Map");
        InputLines.Run("click HumanOpponent");
        InputLines.Run("click " + difficulty);
        InputLines.Run("click CreateButton");
        // Instance is checked first because GameManager doesn't exist until the match is created.
        CleanBoot.RunUntil(() => GameManager.Instance != null && GameManager.Instance.GameState == GameManager.State.WaitingForFactionChoices, 600);
        InputLines.Run("wait 60");
        InputLines.Run("click " + faction + "FactionButton");
    }
}
