// The player profile — loaded from PlayFab merged with the local file, or from the local JSON; saved to both —
// against the start's level table and trials asset (GodLevels.json, Scene.TrialsData) in the start's scene booted to the
// main menu.
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using RALRENOR;
using RALRENOR.GameModes.Trials;
using UnityEngine;
using Xunit;

public class PlayerProfileTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so every test boots
    /// its own scene through this CleanBoot and tears it down again.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot();
    private readonly GodLevels m_levels;
    private readonly TheTrialsData m_trials;

    public PlayerProfileTests()
    {
        // The boot comes first, so that the sign-in, the scene data and the profile file name
        // below are set on the booted scene rather than on one the boot would replace.
        m_boot.ReturningPlayerToMainMenu();
        ProgressSignIn.SignIn("profile-tester");
        m_levels = Scene.Data<GodLevels>("GodLevels.json"); // levels 0-9
        m_trials = Scene.TrialsData;
        // LoadProfile reads and writes this name, so the tests can seed player.json before a load
        // and read it back after a save.
        PlayerProfile.ProfileFileName = "player.json";
    }

    public void Dispose()
    {
        m_boot.Dispose();
    }

    /// <summary>
    /// The value comes back through a callback, so two frames are run to let it arrive; the error
    /// callback does nothing, so a failed call returns null.
    /// </summary>
    private static string _onlineData()
    {
        string data = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => { data = r.Data["data"].Value; }, e => { });
        Engine.RunFrames(2);
        return data;
    }

    [Fact]
    public void PlayfabProfileIsMergedWithTheLocalFileAndSavedToBoth()
    {
        // Each side holds some fields larger than the other's: the local file has more points and
        // a later announcement, the online copy has a higher level. The asserts expect the merged
        // profile to keep the larger of each, and to keep a first-time flag of false if either
        // side has false.
        File.WriteAllText("player.json", "{\"VersionNumber\":1,\"Name\":\"local\",\"Level\":2,\"DivinityPoints\":450,\"LastAnnouncementSeen\":3,\"FirstEverUser\":false}");
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
        {
            Data = new Dictionary<string, string> { { "data", "{\"VersionNumber\":1,\"Level\":3,\"DivinityPoints\":40,\"LastAnnouncementSeen\":1,\"FirstEverUser\":true}" } }
        }, r => { }, e => { });
        // Two frames let the upload land in the online data before the load reads it.
        Engine.RunFrames(2);
        string loaded = null;

        // Three frames are run after the load so that the online fetch, the merge and both saves
        // can finish before the asserts.
        PlayerProfile.LoadProfile(m_levels, m_trials).Then(path => { loaded = path; });
        Engine.RunFrames(3);

        PlayerProfile player = PlayerProfile.CurrentPlayer;
        // When the online copy takes part, the promise is expected to resolve with an empty string
        // rather than a file name.
        Assert.Equal("", loaded);
        Assert.Equal(3, player.Level);
        Assert.Equal(450, player.DivinityPoints);
        Assert.Equal(3, player.LastAnnouncementSeen);
        Assert.False(player.FirstTimeUser);
        Assert.NotNull(player.ComfortSettings);
        Assert.Contains("\"Level\":3", File.ReadAllText("player.json"));
        Assert.Contains("\"Level\":3", _onlineData());
    }

    [Fact]
    public void MergeCapsLevelsAndXpTheLevelTableDoesNotAllow()
    {
        // No LoadProfile runs in this test, so the tables the merge checks against are set on the
        // static properties directly.
        PlayerProfile.GodLevels = m_levels;
        PlayerProfile.TheTrialsData = m_trials;
        PlayerProfile beyondTable = PlayerProfile.CreateNew();
        beyondTable.SetSerializedData("{\"VersionNumber\":1,\"Level\":12,\"DivinityPoints\":70}");
        PlayerProfile tooMuchXp = PlayerProfile.CreateNew();
        tooMuchXp.SetSerializedData("{\"VersionNumber\":1,\"Level\":2,\"DivinityPoints\":900}");

        // The table runs only from level 0 to level 9, so level 12 is expected to be cut to 9,
        // with its points dropped to 0.
        PlayerProfile capped = PlayerProfile.CreateNew().MergeProfiles(beyondTable);
        // Level 2 is inside the table, so it is kept, and only the points above what the table
        // allows are trimmed.
        PlayerProfile trimmed = PlayerProfile.CreateNew().MergeProfiles(tooMuchXp);

        Assert.Equal(9, capped.Level);
        Assert.Equal(0, capped.DivinityPoints);
        Assert.Equal(2, trimmed.Level);
        Assert.Equal(700 - 5, trimmed.DivinityPoints);
    }

    [Fact]
    public void LocalProfileWithoutAVersionLosesItsOldProgress()
    {
        File.WriteAllText("player.json", "{\"Name\":\"old\",\"Level\":7,\"DivinityPoints\":120,\"MPRating\":1500,\"LastAnnouncementSeen\":2}");
        string loaded = null;

        // No frame is stepped before the asserts, so with the third argument true the load is
        // expected to finish at once and to resolve with the local file's name.
        PlayerProfile.LoadProfile(m_levels, m_trials, true).Then(path => { loaded = path; });

        PlayerProfile player = PlayerProfile.CurrentPlayer;
        Assert.Equal("player.json", loaded);
        // With no VersionNumber, level, points and rating are expected to reset to 0, while the
        // last announcement seen survives and the rewritten file gains version 1.
        Assert.Equal(0, player.Level);
        Assert.Equal(0, player.DivinityPoints);
        Assert.Equal(0, player.MPRating);
        Assert.Equal(2, player.LastAnnouncementSeen);
        Assert.Contains("\"VersionNumber\":1", File.ReadAllText("player.json"));
    }
}
