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
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly string m_previousDataPath = Application.persistentDataPath;
    private GameState m_root;

    public PracticeAiTests()
    {
        Engine.Reset();
        Input.ResetInputAxes();
        typeof(LocalSettings).GetField("m_loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFab.PlayFabLocalService.Reset();
        PhotonNetwork.ResetState();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        PlayfabConfig.Config = null;
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnorePlayfab = true;
        UserInfo.Current.IgnoreSteam = true;
        Application.SetPersistentDataPath(m_dir.Path);
    }

    public void Dispose()
    {
        PhotonNetwork.ResetState();
        Application.SetPersistentDataPath(m_previousDataPath);
        m_dir.Dispose();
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
        var profile = PlayerProfile.CreateNew();
        profile.FirstTimeUser = false;
        profile.Name = "Thor";
        profile.saveToFile(System.IO.Path.Combine(m_dir.Path, "player.json"));
        m_root = Scene.Build();
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        RunUntil(() => Program.StatePath(m_root) == "InRealmState/MainMenuState", 400);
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
