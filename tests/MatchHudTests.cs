// The in-match HUD and the 3D match info text: the desktop HUD of MatchFlowTests' MatchArena driven by the master's
// GameManager (its IInfoMessageDisplay), a tower tracker, and the 3D MatchInfoText laid out with the digit, colon,
// ready-button and message prefabs it instantiates. The minimap is covered by MinimapTests.
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hook = RALRENOR.Audio.NarratorAudioPlayer.Hook;

public class MatchHudTests
{
    private readonly MatchArena m_match;

    public MatchHudTests()
    {
        m_match = new MatchArena();
        // Cleared so that only this test's narrator events are seen.
        AkSoundEngine.PostedEvents.Clear();
        // The narrator says the countdown numbers as Wwise events.
        var hooks = new[] { Hook.Ten, Hook.Nine, Hook.Three, Hook.Two, Hook.One };
        var events = new AudioEvent[hooks.Length];
        for (int i = 0; i < hooks.Length; ++i)
        {
            events[i] = ScriptableObject.CreateInstance<AudioEvent>();
            events[i].UseWwiseEvent = true;
            events[i].WwiseEvent = new AK.Wwise.Event { Name = "VO_" + hooks[i] };
        }
        // The two arrays are matched by index: m_hooks[i] is said through m_events[i], named VO_
        // plus the hook, such as VO_Three.
        TestArena.SetPrivate(Narrator.Instance.AudioPlayer, "m_hooks", System.Array.ConvertAll(hooks, h => (int)h));
        TestArena.SetPrivate(Narrator.Instance.AudioPlayer, "m_events", events);
    }

    // ---- in-match HUD ----

    // The prepare-for-war timer runs down on the HUD as minutes:seconds, red under ten, the narrator counting the
    // last seconds.
    [Fact]
    public void PrepareTimerCountsDownOnTheHudWithTheNarratorCountingTheLastSeconds()
    {
        m_match.Chosen();
        m_match.Enter(GameManager.State.PrepareForWar);
        HUDController hud = HUDController.Instance;
        var shown = new List<string>();
        Color atThree = Color.clear;
        while (m_match.State() != GameManager.State.War)
        {
            Engine.Step();
            // Only changes of text are recorded, one entry per value shown.
            if (shown.Count == 0 || shown[shown.Count - 1] != hud.TimerText.text) shown.Add(hud.TimerText.text);
            if (hud.TimerText.text == "0:03") atThree = hud.TimerText.color;
        }

        Assert.Contains("0:09", shown);
        Assert.True(shown.IndexOf("0:09") < shown.IndexOf("0:01"));
        // 0:03 is under ten seconds, so the text must be red.
        Assert.Equal(Color.red, atThree);
        var spoken = AkSoundEngine.PostedEvents.ConvertAll(e => e.EventName);
        int three = spoken.IndexOf("VO_Three");
        Assert.True(three >= 0 && spoken.IndexOf("VO_Two") > three && spoken.IndexOf("VO_One") > spoken.IndexOf("VO_Two"), string.Join(",", spoken));
        // Said once, even though 0:03 stays on screen for many frames.
        Assert.Single(spoken.FindAll(s => s == "VO_Three"));
    }

    // A seat's tower tracker follows its flag tower's health and shows it destroyed when it falls.
    [Fact]
    public void TowerTrackerFollowsItsFlagTowersHealthAndShowsItDestroyed()
    {
        m_match.Chosen();
        FlagTower tower = m_match.FlagTowers(m_match.Gods[1], 1)[0];
        HUDController hud = HUDController.Instance;
        TowerTrackerUI tracker = hud.Seat1Towers[0];
        hud.gameObject.SetActive(true);
        // Four trackers per seat are shown, so index 5 below lies past them.
        hud.SetNumberOfTowers(4);                               // the trackers shown, as the match has them

        // The tower is joined to seat 1's first tracker.
        hud.LinkFlagTowerToUI(tower, 1, 0);
        // A quarter of the original health should fill a quarter of the bar.
        tower.Health = tower.GetOriginalHealth() * 0.25f;
        Engine.Step();
        float fill = tracker.TowerFG.fillAmount;
        hud.DestroyTower(1, 0);
        hud.DestroyTower(1, 5);                                  // no such tracker: ignored

        Assert.Equal(0.25f, fill, 3);
        Assert.True(tracker.TowerDestroyed.gameObject.activeSelf);
        Assert.False(tracker.TowerFG.gameObject.activeSelf);
    }

    // An AI seat's name loses its markup and line breaks; names are hidden when the user asks; only seats 0 and 1.
    [Fact]
    public void PlayerNamesDropAiMarkupAndCanBeHidden()
    {
        HUDController hud = HUDController.Instance;
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();

        // An AI name, so its markup goes and the line break becomes a space.
        hud.SetPlayerName("Lord<sprite=3>\nof Bones", 1, true);
        // Not an AI, so the markup is kept.
        hud.SetPlayerName("Ann<b>", 0, false);
        string left = hud.LeftName.text;
        UserInfo.Current.HideNames = true;
        hud.SetPlayerName("Bob", 0, false);

        Assert.Equal("Lord of Bones", hud.RightName.text);
        Assert.Equal("Ann<b>", left);
        Assert.Equal("", hud.LeftName.text);
        // Assert.Throws wants exactly System.Exception, not a subclass.
        Assert.Throws<System.Exception>(() => hud.SetPlayerName("Eve", 2, false));
    }

    // ---- 3D match info text ----

    // The 3D timer shows minutes, tens and ones digits behind a colon; under ten a single red digit that the
    // narrator says; at zero nothing. The HUD timer follows.
    [Fact]
    public void TimerDigitsShowMinutesAndSecondsThenASingleRedCountdownDigit()
    {
        MatchInfoText info = InfoText();

        // 75 s is 1:15, shown as minutes 1, tens 1 and ones 5.
        info.ShowTimer(75);
        Engine.Step();
        List<string> digits = Children(info.TimerPosition);
        bool colon = info.ColonText.activeSelf;
        string hudText = HUDController.Instance.TimerText.text;
        // Under ten seconds, only a single digit remains.
        info.SetTimer(9.4f);
        Engine.Step();
        List<string> countdown = Children(info.TimerPosition);
        // The first digit's material, which must be tinted red.
        Color red = info.TimerPosition.GetChild(0).GetComponentInChildren<MeshRenderer>().material.color;
        info.SetTimer(0f);
        Engine.Step();

        Assert.Equal(new[] { "Digit1(Clone)", "Digit1(Clone)", "Digit5(Clone)" }, digits);
        Assert.True(colon);
        Assert.Equal("1:15", hudText);
        Assert.Equal(new[] { "Digit9(Clone)" }, countdown);
        Assert.Equal(Color.red, red);
        Assert.Contains("VO_Nine", AkSoundEngine.PostedEvents.ConvertAll(e => e.EventName));
        // At zero, no digits stay active and the colon hides.
        Assert.Empty(Children(info.TimerPosition));
        Assert.False(info.ColonText.activeSelf);
    }

    // A banner comes from the language's text objects; while the game is paused a new banner stays hidden until
    // the game resumes.
    [Fact]
    public void BannerSlamsComeFromTheTextObjectsAndStayHiddenWhilePaused()
    {
        MatchInfoText info = InfoText();

        info.ShowMessage(MatchInfoText.Message.Round2Begin);
        Engine.Step();
        List<string> round = Children(info.TextObjectsParent);
        info.PauseGame();
        // Shown while paused, so it must stay hidden until ResumeGame.
        info.ShowMessage(MatchInfoText.Message.SuddenDeath);
        Engine.Step();
        List<string> whilePaused = Children(info.TextObjectsParent);
        info.ResumeGame();

        // Round2Begin picks the second entry of RoundsText.
        Assert.Equal(new[] { "Round2(Clone)" }, round);
        Assert.Empty(whilePaused);
        Assert.Equal(new[] { "SuddenDeath(Clone)" }, Children(info.TextObjectsParent));
        Assert.True(info.IsShowingMessage());
    }

    // ---- helpers ----

    // The match scene's 3D info text: digit prefabs (a collider for their width, a mesh to tint), a colon, the
    // ready button, the score and message anchors; the language's text objects in the common data.
    private MatchInfoText InfoText()
    {
        GameObject prefabs = m_match.PrefabRoot;
        var texts = ScriptableObject.CreateInstance<TextObjects>();
        // One prefab per round; a round message picks its round's entry.
        texts.RoundsText = new[] { Prefab("Round1", prefabs), Prefab("Round2", prefabs), Prefab("Round3", prefabs) };
        texts.SuddenDeathText = Prefab("SuddenDeath", prefabs);
        texts.ReadyShieldText = Prefab("ReadyShield", prefabs);
        Add<TextMeshPro>("Text", texts.ReadyShieldText.transform);
        // The language's text objects, looked up under English.
        GameplayDataManager.Instance.Data.LanguageTextObjectsMap = new Dictionary<string, TextObjects> { { "English", texts } };

        var go = new GameObject("MatchInfoText");
        // Inactive until every field is set, so whatever runs on activation sees them all.
        go.SetActive(false);
        MatchInfoText info = go.AddComponent<MatchInfoText>();
        info.TextLight = Add<Light>("Light", go.transform);
        info.TimerPosition = Node("Timer", go.transform);
        info.DigitsText = new GameObject[10];
        for (int i = 0; i < 10; ++i)
        {
            // Instantiated copies are named with (Clone), which the assertions compare against.
            info.DigitsText[i] = Prefab("Digit" + i, prefabs);
            info.DigitsText[i].AddComponent<BoxCollider>();
            Add<MeshRenderer>("Mesh", info.DigitsText[i].transform).sharedMaterial = new Material(Shader.Find("Standard"));
        }
        info.ColonText = Node("Colon", go.transform).gameObject;
        info.ColonText.AddComponent<BoxCollider>();
        info.MinutesTransform = Node("Minutes", go.transform);
        info.SecondsTensTransform = Node("SecondsTens", go.transform);
        info.ReadyButtonTransform = Node("ReadyButtonAnchor", go.transform);
        info.PlayerScoreTransform = Node("PlayerScore", go.transform);
        info.EnemyScoreTransform = Node("EnemyScore", go.transform);
        info.ScoreTransform = Node("Score", go.transform);
        info.ScoreTransform.gameObject.SetActive(false);
        info.ScoreMaterialBase = new Material(Shader.Find("Standard"));
        ReadyButton ready = Prefab("ReadyButton", prefabs).AddComponent<ReadyButton>();
        ready.gameObject.AddComponent<Animator>();
        ready.ReadyTextLocation = Node("TextLocation", ready.transform);
        info.ReadyButtonPrefab = ready.gameObject;
        info.FactionTextPrefabs = new Dictionary<Faction, GameObject>();
        info.FactionTextRightPrefabs = new Dictionary<Faction, GameObject>();
        info.FactionChoicesParent = Node("FactionChoices", go.transform).gameObject;
        info.TextObjectsParent = Node("TextObjects", go.transform);
        info.NonTextObjects = Node("NonText", go.transform);
        go.SetActive(true);
        Engine.Step();
        return info;
    }

    private static GameObject Prefab(string name, GameObject prefabs)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        go.AddComponent<Animator>();
        return go;
    }

    private static Transform Node(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    private static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent).gameObject.AddComponent<T>();
    }

    // The names of the active children.
    private static List<string> Children(Transform parent)
    {
        var names = new List<string>();
        for (int i = 0; i < parent.childCount; ++i)
        {
            // Inactive children are skipped, so hidden digits and banners do not count.
            if (parent.GetChild(i).gameObject.activeSelf) names.Add(parent.GetChild(i).name);
        }
        return names;
    }
}
