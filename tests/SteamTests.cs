// PlayFab sign-in and the Steam stats and achievements with a Steam client running (the start's --steam NAME): the boot signs in to PlayFab with the ticket that
// Steam issued and the profile takes the Steam persona name; the Steam stat storage (SteamStatsAndAchievements, which the
// start's scene holds where Steam runs) unlocks an achievement from play, Steam stores it and its toast shows.
using System;
using RALRENOR;
using RALRENOR.Achievement;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;

public class SteamTests : IDisposable
{
    /// <summary>
    /// Neither PlayFab nor Steam is skipped, so the boot takes the Steam-ticket sign-in that these
    /// tests check.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot(ignorePlayfab: false, ignoreSteam: false);

    public void Dispose()
    {
        m_boot.Dispose();
    }

    // A returning player named Thor boots with Freyja signed in to Steam, to the main menu (after the title data's news).
    private void BootWithSteam()
    {
        // The Steam client has to run before the boot, because the boot signs in with the ticket
        // it issues.
        SteamAPI.RunClient("Freyja");
        m_boot.ReturningPlayerToMainMenu();
        // The announcements only show when the title data has news, so they are clicked through
        // only then.
        if (Program.StatePath(Scene.Root) == "InRealmState/AnnouncementsState")
            InputLines.Run("click NextAndOkButton");
        InputLines.Run("wait 100");
    }

    [Fact]
    public void BootSignsInWithSteamAndTheMainMenuShowsThePersonaName()
    {
        BootWithSteam();

        var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
        Assert.Equal("InRealmState/MainMenuState", Program.StatePath(Scene.Root));
        Assert.True(PlayfabAuthenticator.IsAuthenticated);
        // The id PlayFab signed in with must be the running client's own Steam id.
        Assert.Equal(SteamUser.GetSteamID().ToString(), PlayfabAuthenticator.SteamID);
        Assert.Equal("Freyja", menu.PlayerNameText.text);
        Assert.True(menu.QuickMatchButton.interactable);
    }

    [Fact]
    public void WearingAnotherMaskUnlocksItsAchievementOnSteamAndToastsIt()
    {
        BootWithSteam();

        Player.LocalPlayer.SetNewMask(1); // the mask shop's Select
        Engine.RunFrames(60); // the achievements are checked every second; Steam answers the store on a later frame

        bool achieved;
        SteamUserStats.GetAchievement("A_NEW_DAY_A_NEW_MASK", out achieved);
        ToastController toasts = BootstrapMainUI.Instance.CameraRig.ToastController;
        // The toast's title is a private field, read by reflection.
        var title = (TextMeshProUGUI)TestArena.GetPrivate(toasts, "m_titleText");
        Assert.True(achieved);
        Assert.True(AchievementManager.Instance.GetStats().HasBeenAchieved(EAchievementId.ChangeYourFace));
        Assert.True(title.gameObject.activeInHierarchy);
        // The toast shows the localization term, not the Steam achievement name.
        Assert.Equal("ACH_Name_38", title.GetComponent<I2.Loc.Localize>().Term);
    }
}
