// The operator's stat file — GoogleSheetDatabase.CreateStatsJson turns the sheets it parsed into the
// compressed, encoded title-data file the clients decode; ProcessPrizeManager.ProcessPrizes walks last week's
// top XP players and gives each the masks of their tiers through the getPrizes and setPrizes cloud scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using RALRENOR;
using UnityEngine;
using Xunit;

public class OperatorStatTests : IDisposable
{
    /// <summary>
    /// Holds the stat files the test writes; it is disposed in Dispose together with clearing the
    /// title-data path.
    /// </summary>
    private readonly ScratchDirectory m_dir = new ScratchDirectory();

    public OperatorStatTests()
    {
        Engine.Reset();
        ProgressSignIn.SignIn("operator");
    }

    public void Dispose()
    {
        // Clearing the path keeps a later test from reading this test's file as title data.
        PlayFabSettings.TitleDataPath = null;
        m_dir.Dispose();
    }

    /// <summary>
    /// Table names pair by index with their JSON rows, and the RuntimeChooser row picks the Live
    /// sheet for each kind, matching the names of the other four tables; unit costs are given as
    /// strings and the spell cost as a number.
    /// </summary>
    private static void SheetsArrive()
    {
        var names = new List<string> { "RuntimeChooser", "unit_Live", "tower_Live", "trap_Live", "spell_Live" };
        var rows = new List<string>
        {
            "[{\"Type\":\"Game\",\"UnitSheet\":\"Live\",\"TowerSheet\":\"Live\",\"TrapSheet\":\"Live\",\"SpellSheet\":\"Live\"}]",
            "[{\"Entity\":\"Giant\",\"SpawnCost\":\"6\",\"UnlockLevel\":3,\"PopCap\":2,\"UnitAttackRange\":1.5}," +
            "{\"Entity\":\"Giant2\",\"SpawnCost\":\"6\",\"UnitAttackRange\":2.5}," +
            "{\"Entity\":\"Warrior\",\"SpawnCost\":\"2\"}]",
            "[{\"Entity\":\"FlagTower\",\"UnitAttackRange\":4}]",
            "[{\"Entity\":\"SpikeTrap\",\"SpawnCost\":\"3\"}]",
            "[{\"Spell\":\"FireFromSky\",\"SpawnCost\":5,\"Radius\":3}]"
        };
        // Invoking the processed-response callback directly delivers the tables as if the
        // getAllTables query had answered.
        CloudConnectorCore.processedResponseCallback.Invoke(CloudConnectorCore.QueryType.getAllTables, names, rows);
    }

    [Fact]
    public void StatFileFromTheSheetsIsReadBackByTheClientsLoader()
    {
        // The operator's tool: the sheets come in from Google, the file is written for upload.
        new GameObject("GoogleSheetDatabase").AddComponent<GoogleSheetDatabase>();
        // One step lets the new component start before the sheets are delivered to it.
        Engine.Step();
        SheetsArrive();
        // The base path "Stats" with version 7 produces Stats_V_7.json for upload and
        // Stats_V_7_Uncompressed.json beside it, and both are read below.
        GoogleSheetDatabase.CreateStatsJson(Path.Combine(m_dir.Path, "Stats"), GoogleSheetDatabase.STAT_KEY_PC, 7);
        string upload = Path.Combine(m_dir.Path, "Stats_V_7.json");
        // The upload holds the encoded stats under the PC key, and decoding them gives back
        // exactly the text of the uncompressed file.
        string encoded = (string)JObject.Parse(File.ReadAllText(upload))[GoogleSheetDatabase.STAT_KEY_PC];
        Assert.Equal(File.ReadAllText(Path.Combine(m_dir.Path, "Stats_V_7_Uncompressed.json")), GoogleSheetDatabase.DecodeStatString(encoded));

        // A client in a new scene, with the file as the title's data.
        Engine.Reset();
        // From here the title data comes from the uploaded file.
        PlayFabSettings.TitleDataPath = upload;
        // The client carries stat version 0, and the file's version 7 is the one that ends up
        // active.
        new GameObject("BootstrapMainUI").AddComponent<BootstrapMainUI>().StatVersionWithClient = 0;
        GameObject data = new GameObject("GameplayDataManager");
        // The object stays inactive until Data and its four lists are set, because Unity runs
        // Awake on a component of an inactive object only once that object is activated.
        data.SetActive(false);
        GameplayDataManager manager = data.AddComponent<GameplayDataManager>();
        manager.Data = ScriptableObject.CreateInstance<CommonData>();
        manager.Data.EntityData = new List<ChooserWidgetElementData>();
        manager.Data.ExtraEntities = new List<RALRENOR.Entities.Entity>();
        manager.Data.AllCards = new List<ChooserWidgetElement>();
        manager.Data.CardToEntityMap = new List<EntityType>();
        data.SetActive(true);
        new GameObject("GoogleSheetDatabase").AddComponent<GoogleSheetDatabase>();
        Engine.Step();
        string message = null;
        // Success stores the message and failure stores "ERR " plus the error, so the assert below
        // prints it; the progress callback is ignored.
        GoogleSheetDatabase.LoadStatsFromJson(false, m => { }).Then(m => { message = m; }).Catch(e => { message = "ERR " + e; });
        // Three frames let the load finish before the message is checked.
        Engine.RunFrames(3);

        Assert.True(message != null && message.Contains("Playfab"), message);
        Assert.Equal(7, GoogleSheetDatabase.ActiveStatVersion);
        // The sheet's string "6" comes back as the int cost 6.
        Assert.Equal(6, GoogleSheetDatabase.GetCostForEntity("Giant"));
        Assert.Equal(3, GoogleSheetDatabase.GetUnlockLevelForEntity("Giant"));
        Assert.Equal(2.5f, GoogleSheetDatabase.GetVisualizerRangeForEntity("Giant", 1)); // "Giant2" is Giant's level 2
        Assert.Equal(2, GoogleSheetDatabase.GetCostForEntity("Warrior"));
        Assert.Equal(4f, GoogleSheetDatabase.GetVisualizerRangeForEntity("FlagTower", 0));
        Assert.Equal(3, GoogleSheetDatabase.GetCostForEntity("SpikeTrap"));
        Assert.Equal(5, GoogleSheetDatabase.GetCostForSpell("FireFromSky"));
        Assert.Equal(3f, GoogleSheetDatabase.GetRangeForSpell("FireFromSky"));
    }

    private static string PostXp(string customId, int xp)
    {
        string id = null;
        // Logs in with the custom id, creating the account if needed; id stays null if the login
        // fails.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { TitleId = PlayFabSettings.TitleId ?? "T", CustomId = customId, CreateAccount = true },
            r => { id = r.PlayFabId; }, e => { });
        // Two frames let the login reply arrive before the statistic is posted under that session.
        Engine.RunFrames(2);
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "xp", Value = xp } } },
            r => { }, e => { });
        Engine.RunFrames(2);
        return id;
    }

    [Fact]
    public void PrizesGoToLastWeeksTopPlayersOneEveryTwoSeconds()
    {
        string alice = PostXp("alice", 500);
        string bob = PostXp("bob", 300);
        PlayFabLocalService.ResetStatistic("xp"); // the weekly reset
        string carol = PostXp("carol", 900); // this week only
        // One player has prizes at 2.2 s and still one at 3.5 s, two by 4.5 s and still two at 8
        // s; the player with only this week's XP never gets any.
        float[] checkpoints = { 2.2f, 3.5f, 4.5f, 8f };
        var awarded = new List<int>();

        new GameObject("Prizes").AddComponent<ProcessPrizeManager>().ProcessPrizes(1, 2, 3, 1, 10, 100);
        // start is taken right after the call, and each checkpoint is measured from it.
        float start = Time.time;
        foreach (float checkpoint in checkpoints)
        {
            // Steps the engine until the game clock is the checkpoint's seconds past start.
            while (Time.time - start < checkpoint)
            {
                Engine.Step();
            }
            // Counts the players whose prizes record exists.
            awarded.Add(new[] { alice, bob, carol }.Count(id => PrizesOf(id) != null));
        }

        Assert.Equal(new[] { 1, 1, 2, 2 }, awarded);
        Assert.Equal(new List<int> { 1, 2, 3 }, PrizesOf(alice).MaskPrizes.Owned); // first place: every tier's mask
        // First place also has 1 as its MaskIndex.
        Assert.Equal(1, PrizesOf(alice).MaskPrizes.MaskIndex);
        // Second place owns only 2 and 3.
        Assert.Equal(new List<int> { 2, 3 }, PrizesOf(bob).MaskPrizes.Owned);
    }

    // The prizes the backend keeps for a player (the "prizes" user data that the player's profile loads).
    private static Prizes PrizesOf(string playFabId)
    {
        UserDataRecord record;
        // The prizes are a JSON record under "prizes" in the player's user data, and null means
        // none were given, which the count above relies on.
        return PlayFabLocalService.FindById(playFabId).Data.TryGetValue("prizes", out record) ? JsonUtility.FromJson<Prizes>(record.Value) : null;
    }
}
