// J74/J75: the AI casting cards — the start's scene (Scene.Build, Arena.cs) through Single Player → Practice → Create
// into the offline practice match; the AI god's brain picks cards on its thread and the AI god casts them in
// PrepareForWar and in War.
using System;
using System.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Net;
using UnityEngine;
using Xunit;

public class PracticeAiTests : IDisposable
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

        RunUntil(() => game.GameState == GameManager.State.PrepareForWar, 600);
        RunUntil(() => AiCasts() > 0 || game.GameState != GameManager.State.PrepareForWar, 600);
        int castInPrepare = AiCasts();
        InputLines.Run("click ReadyButton");
        RunUntil(() => game.GameState == GameManager.State.War, 600);
        RunUntil(() => AiCasts() > castInPrepare || game.GameState != GameManager.State.War, 600);

        Assert.True(castInPrepare > 0);
        Assert.Equal(GameManager.State.War, game.GameState);
        Assert.True(AiCasts() > castInPrepare);
    }

    // The cards the AI god has cast so far (its card instances' uses).
    private static int AiCasts()
    {
        var ai = UnityEngine.Object.FindObjectOfType<AIPlayer>();
        if (ai == null || ai.Cards == null)
            return 0;
        return ai.Cards.Sum(card => ai.GetCardInstanceList().GetCardInstance(card) != null ? ai.GetCardInstanceList().GetCardInstance(card).NumUses : 0);
    }

    // A returning user boots offline to the main menu, then Single Player → Practice (Human map, Human opponent,
    // medium) → Create, and picks the Human faction at the seat's scroll.
    private void ToPracticeMatch()
    {
        m_root = m_boot.ReturningPlayerToMainMenu();
        InputLines.Run("wait 100");
        InputLines.Run("click SinglePlayerButton");
        InputLines.Run("wait 60");
        InputLines.Run("click PracticeButton");
        InputLines.Run("wait 60");
        InputLines.Run("click HumanOpponent");
        InputLines.Run("click MediumButton");
        InputLines.Run("click CreateButton");
        RunUntil(() => GameManager.Instance != null && GameManager.Instance.GameState == GameManager.State.WaitingForFactionChoices, 600);
        InputLines.Run("wait 60");
        InputLines.Run("click HumanFactionButton");
    }

    private static int RunUntil(Func<bool> done, int maxFrames)
    {
        int frames = 0;
        while (frames < maxFrames && !done())
        {
            Engine.Step();
            frames++;
        }
        return frames;
    }
}
