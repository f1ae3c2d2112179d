// Toasts and VR popups: an achievement presented by the AchievementManager shows on the start's camera rig
// as a desktop toast (ArenaScreens.Toasts), queued with message toasts and shown one at a time, the achievement's with
// its voice-over — ToastController.QueueToastAchievement/QueueArbitraryMessage, driven by its Update each frame; on an
// Oculus rig it pops up in the world instead (VRPopupManager.TriggerAchievementPopup, the start's achievement popup).
using System;
using System.Linq;
using I2.Loc;
using RALRENOR;
using RALRENOR.Achievement;
using RALRENOR.UI;
using TMPro;
using UnityEngine;
using Xunit;

public class ToastTests : IDisposable
{
    private readonly CleanBoot m_boot = new CleanBoot();

    public void Dispose()
    {
        m_boot.Dispose();
    }

    // AchievementManager.PresentAchievementToast (the manager is internal to the game's assembly).
    private static void PresentAchievement(EAchievementId id)
    {
        Type manager = typeof(PlayerProfile).Assembly.GetType("RALRENOR.Achievement.AchievementManager");
        object instance = manager.GetProperty("Instance").GetValue(null);
        manager.GetMethod("PresentAchievementToast").Invoke(instance, new object[] { id });
    }

    // The start's scene, built: the rig, its toasts and the popups; the stat storage makes the AchievementManager.
    private static void Boot()
    {
        // Drops any manager left by an earlier test, so the scene's stat storage makes a fresh
        // one.
        typeof(PlayerProfile).Assembly.GetType("RALRENOR.Achievement.AchievementManager").GetMethod("Destroy").Invoke(null, new object[] { null });
        Scene.Build();
        Engine.Step();
        // Clears the boot's sounds, so the last assert counts only what the toasts post.
        AkSoundEngine.PostedEvents.Clear();
    }

    [Fact]
    public void QueuedToastsShowOneAtATimeAndOnlyTheAchievementSpeaks()
    {
        Boot();
        ToastController toasts = BootstrapMainUI.Instance.CameraRig.ToastController;
        var container = (GameObject)TestArena.GetPrivate(toasts, "m_uiContainer");
        var title = (TextMeshProUGUI)TestArena.GetPrivate(toasts, "m_titleText");
        var kind = (TextMeshProUGUI)TestArena.GetPrivate(toasts, "m_notificationKindText");

        PresentAchievement(EAchievementId.SoldierOfTheKingdom);
        // Queued behind the achievement, so it may only show once that toast has gone.
        toasts.QueueArbitraryMessage("MSG_Kind", "Hello", false);
        Engine.Step();
        string firstTitle = title.GetComponent<Localize>().Term;
        bool shown = container.activeSelf;
        Engine.RunFrames(195); // 3.9 s of the 4 s voice-over
        bool stillFirst = container.activeSelf && title.text != "Hello";
        int frames = 0;
        // Waits for the first toast to hide. The 20-frame cap ends the loop if it never does, and
        // hiddenBetween then fails.
        while (container.activeSelf && frames < 20)
        {
            Engine.Step();
            ++frames;
        }
        bool hiddenBetween = !container.activeSelf;
        // One frame after the gap the queued message takes the panel.
        Engine.Step();

        Assert.Equal("ACH_Name_1", firstTitle);
        Assert.True(shown);
        Assert.True(stillFirst);
        Assert.True(hiddenBetween);
        Assert.True(container.activeSelf);
        Assert.Equal("Hello", title.text);
        Assert.Equal("MSG_Kind", kind.GetComponent<Localize>().Term);
        // Exactly one voice-over: the message toast posts no sound.
        Assert.Equal(new[] { "Play_VO_Achievement_Unlocked" }, AkSoundEngine.PostedEvents.Select(e => e.EventName).ToArray());
    }

    // On Oculus the achievement pops up before the camera, says its line and goes after its time; no toast shows.
    [Fact]
    public void OnOculusAnAchievementPopsUpInTheWorldForItsTime()
    {
        Boot();
        // Switched before the achievement is presented, so it goes to the world popup and not the
        // desktop toast.
        BootstrapMainUI.Instance.CameraRig.VRControls.m_controllerPlatform = ControllerSetup.ControllerPlatform.Oculus;
        var toastPanel = (GameObject)TestArena.GetPrivate(BootstrapMainUI.Instance.CameraRig.ToastController, "m_uiContainer");

        PresentAchievement(EAchievementId.SoldierOfTheKingdom);
        Engine.Step();
        VRAchievementPopup popup = UnityEngine.Object.FindObjectOfType<VRAchievementPopup>();
        string title = popup.AchievementTitle.GetComponent<Localize>().Term;
        // The cast drops the fraction, and the 2 spare frames go past the end. A 5 s popup at 0.02
        // s a frame runs 250 + 2 = 252 frames.
        Engine.RunFrames((int)(popup.Duration / Engine.FrameTime) + 2);

        Assert.Equal("ACH_Name_1", title);
        Assert.Equal(new[] { "Play_VO_Achievement_Unlocked" }, AkSoundEngine.PostedEvents.Select(e => e.EventName).ToArray());
        Assert.False(toastPanel.activeSelf);
        Assert.Null(UnityEngine.Object.FindObjectOfType<VRAchievementPopup>());
    }
}
