// J112 toasts: queued achievement and message toasts shown one at a time, the achievement's with its voice-over —
// ToastController.QueueToastAchievement/QueueArbitraryMessage, driven by its Update each frame.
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
        var go = new GameObject("Toasts");
        go.SetActive(false);
        ToastController toasts = go.AddComponent<ToastController>();
        var container = new GameObject("Container");
        container.SetActive(false);
        TextMeshProUGUI title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
        TextMeshProUGUI kind = new GameObject("Kind").AddComponent<TextMeshProUGUI>();
        TestArena.SetPrivate(toasts, "m_uiContainer", container);
        TestArena.SetPrivate(toasts, "m_titleText", title);
        TestArena.SetPrivate(toasts, "m_notificationKindText", kind);
        go.SetActive(true);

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
