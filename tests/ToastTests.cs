// J112 toasts: queued achievement and message toasts shown one at a time, the achievement's with its voice-over —
// ToastController.QueueToastAchievement/QueueArbitraryMessage on the start's camera rig (ArenaScreens.Toasts), driven by
// its Update each frame.
using System.Linq;
using I2.Loc;
using RALRENOR.Achievement;
using RALRENOR.UI;
using TMPro;
using UnityEngine;
using Xunit;

public class ToastTests
{
    [Fact]
    public void QueuedToastsShowOneAtATimeAndOnlyTheAchievementSpeaks()
    {
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        ToastController toasts = ArenaScreens.Toasts(new GameObject("CameraRig").transform, new GameObject("Main2DUICanvas").transform);
        var container = (GameObject)TestArena.GetPrivate(toasts, "m_uiContainer");
        var title = (TextMeshProUGUI)TestArena.GetPrivate(toasts, "m_titleText");
        var kind = (TextMeshProUGUI)TestArena.GetPrivate(toasts, "m_notificationKindText");

        toasts.QueueToastAchievement(EAchievementId.SoldierOfTheKingdom);
        toasts.QueueArbitraryMessage("MSG_Kind", "Hello", false);
        Engine.Step();
        string firstTitle = title.GetComponent<Localize>().Term;
        bool shown = container.activeSelf;
        Engine.RunFrames(195); // 3.9 s of the 4 s voice-over
        bool stillFirst = container.activeSelf && title.text != "Hello";
        int frames = 0;
        while (container.activeSelf && frames < 20)
        {
            Engine.Step();
            ++frames;
        }
        bool hiddenBetween = !container.activeSelf;
        Engine.Step();

        Assert.Equal("ACH_Name_1", firstTitle);
        Assert.True(shown);
        Assert.True(stillFirst);
        Assert.True(hiddenBetween);
        Assert.True(container.activeSelf);
        Assert.Equal("Hello", title.text);
        Assert.Equal("MSG_Kind", kind.GetComponent<Localize>().Term);
        Assert.Equal(new[] { "Play_VO_Achievement_Unlocked" }, AkSoundEngine.PostedEvents.Select(e => e.EventName).ToArray());
    }
}
