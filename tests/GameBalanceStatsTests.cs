// Game balance stats — PlayFab title data Stats_PC (versioned, zlib + base64) or the cached Stats.json,
// served through the cost, unlock level, pop cap and range getters and ActiveStatVersion.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using PlayFab;
using RALRENOR;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a reset engine, a signed-in player and title data read from the
/// repository's TitleData.json. It also gets a client stat version of 0, a GameplayDataManager with
/// empty card lists and a new GoogleSheetDatabase with no stats.
/// </summary>
public class GameBalanceStatsTests : IDisposable
{
    /// <summary>
    /// Disposed in Dispose together with the test.
    /// </summary>
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    /// <summary>
    /// Its StatVersionWithClient is compared against the title data's stats version to decide which
    /// stats win.
    /// </summary>
    private readonly BootstrapMainUI m_main;
    /// <summary>
    /// Counts GameplayDataManager.OnDataUpdated raises: a title data load raises it once, and
    /// keeping the client's stats raises it zero times.
    /// </summary>
    private int m_dataUpdates;

    public GameBalanceStatsTests()
    {
        Engine.Reset();
        ProgressSignIn.SignIn("stats-tester");
        // The Stats_PC entry of this file is what the first test expects to see copied into
        // Stats.json.
        PlayFabSettings.TitleDataPath = ScratchDirectory.RepoFile("src/Assets/TheGodGame/Scripts/Playfab/Resources/TitleData.json");

        m_main = new GameObject("BootstrapMainUI").AddComponent<BootstrapMainUI>();
        // Version 0 keeps the title data's version 1 newer unless a test raises it.
        m_main.StatVersionWithClient = 0;

        GameObject data = new GameObject("GameplayDataManager");
        // Unity runs a component's Awake only once its object is active, so the Data lists are in
        // place before GameplayDataManager starts.
        data.SetActive(false);
        GameplayDataManager manager = data.AddComponent<GameplayDataManager>();
        manager.Data = ScriptableObject.CreateInstance<CommonData>();
        manager.Data.EntityData = new List<ChooserWidgetElementData>();
        manager.Data.ExtraEntities = new List<RALRENOR.Entities.Entity>();
        manager.Data.AllCards = new List<ChooserWidgetElement>();
        manager.Data.CardToEntityMap = new List<EntityType>();
        data.SetActive(true);
        // The event is static, so it outlives this instance; Dispose removes the handler.
        GameplayDataManager.OnDataUpdated += _onDataUpdated;

        // A new scene's database forgets the stats it had.
        new GameObject("GoogleSheetDatabase").AddComponent<GoogleSheetDatabase>();
        Engine.Step();
    }

    private void _onDataUpdated()
    {
        m_dataUpdates++;
    }

    public void Dispose()
    {
        GameplayDataManager.OnDataUpdated -= _onDataUpdated;
        // Clearing the static path stops later tests from reading this title data.
        PlayFabSettings.TitleDataPath = null;
        m_dir.Dispose();
    }

    [Fact]
    public void StatsFromTitleDataFeedTheGettersAndAreCached()
    {
        string message = null;

        // A failure is captured as "ERR " plus the exception, so the assertion below prints it
        // instead of only failing.
        GoogleSheetDatabase.LoadStatsFromJson(false, m => { }).Then(m => { message = m; }).Catch(e => { message = "ERR " + e; });
        // The load completes over frames, so three are run before anything is checked.
        Engine.RunFrames(3);

        Assert.True(message != null && message.Contains("Playfab"), message);
        Assert.Equal(1, GoogleSheetDatabase.ActiveStatVersion);
        Assert.Equal(1, m_dataUpdates);
        Assert.Equal(6, GoogleSheetDatabase.GetCostForEntity("Giant"));
        Assert.Equal(2, GoogleSheetDatabase.GetUnlockLevelForEntity("Giant"));
        Assert.Equal(2, GoogleSheetDatabase.GetPopCapForEntity("Giant"));
        Assert.Equal(4f, GoogleSheetDatabase.GetVisualizerRangeForEntity("FlagTower", 0));
        Assert.Equal(5, GoogleSheetDatabase.GetCostForSpell("FireFromSky"));
        Assert.Equal(3f, GoogleSheetDatabase.GetRangeForSpell("FireFromSky"));
        string titleStats = (string)JObject.Parse(File.ReadAllText(PlayFabSettings.TitleDataPath))["Stats_PC"];
        // The cache holds the Stats_PC string exactly as the title data stores it.
        Assert.Equal(titleStats, File.ReadAllText("Stats.json"));
    }

    [Fact]
    public void ClientWithNewerStatsKeepsItsOwn()
    {
        // Version 2 beats the title data's version 1.
        m_main.StatVersionWithClient = 2;
        string message = null;

        GoogleSheetDatabase.LoadStatsFromJson(false, m => { }).Then(m => { message = m; }).Catch(e => { message = "ERR " + e; });
        Engine.RunFrames(3);

        Assert.Contains("client has latest", message);
        Assert.Equal(2, GoogleSheetDatabase.ActiveStatVersion);
        // A null cost shows that no stats were taken from the title data.
        Assert.Null(GoogleSheetDatabase.GetCostForEntity("Giant"));
        Assert.Equal(0, m_dataUpdates);
    }

    [Fact]
    public void OfflineUsesTheCachedStatsAndWarnsThePlayer()
    {
        string titleStats = (string)JObject.Parse(File.ReadAllText(PlayFabSettings.TitleDataPath))["Stats_PC"];
        // The cache is seeded with the same text the online path would have written.
        File.WriteAllText("Stats.json", titleStats);
        string warning = null;

        // No frames are run: with the offline flag the cached stats load at once and the warning
        // goes through the callback.
        GoogleSheetDatabase.LoadStatsFromJson(true, w => { warning = w; });

        Assert.Equal("MNU_StatFetchError", warning);
        Assert.Equal(1, GoogleSheetDatabase.ActiveStatVersion);
        Assert.Equal(2, GoogleSheetDatabase.GetCostForEntity("Warrior"));
    }
}
