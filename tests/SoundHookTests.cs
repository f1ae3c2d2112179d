// Sound hooks (ButtonAudioPlayer.Play → AudioPlayer._playEvent → AudioEvent.Play: a Wwise event through
// the Wwise stand-in, or the hook's Unity clips in a non-repeating order) and logging (RALRENORLog
// suppression, RALRENORDebug header logs).
using System;
using System.IO;
using System.Reflection;
using RALRENOR;
using RALRENOR.Audio;
using UnityEngine;
using Xunit;

public class SoundHookTests
{
    public SoundHookTests()
    {
        Engine.Reset();
        // Clears the recorded Wwise events so Assert.Single counts only the event this test posts.
        AkSoundEngine.PostedEvents.Clear();
    }

    [Fact]
    public void ButtonHooksPostTheirWwiseEventOrCycleTheirClipsWithoutRepeats()
    {
        var press = ScriptableObject.CreateInstance<AudioEvent>();
        press.UseWwiseEvent = true;
        press.WwiseEvent = new AK.Wwise.Event { Name = "Play_UI_Button_Press" };
        var unpress = ScriptableObject.CreateInstance<AudioEvent>();
        // Three one-second clips. Playing the hook three times must use each clip once, given no
        // repeats in the order.
        unpress.Clips = new[] { new AudioClip("a", 1f), new AudioClip("b", 1f), new AudioClip("c", 1f) };
        // Min equal to max pins the volume, so the source's volume is exactly 0.5.
        unpress.Volume = new RangedFloat { MinValue = 0.5f, MaxValue = 0.5f };
        var player = ScriptableObject.CreateInstance<ButtonAudioPlayer>();
        // Hooks and events are parallel arrays: the hook at index i plays the event at index i.
        Set(player, "m_hooks", new[] { (int)ButtonAudioPlayer.Hook.Press, (int)ButtonAudioPlayer.Hook.Unpress });
        Set(player, "m_events", new[] { press, unpress });
        var button = new GameObject("Button");
        AudioSource source = button.AddComponent<AudioSource>();

        // A Wwise event is posted on the button's GameObject rather than played on the
        // AudioSource. The clip plays below come only from Unpress.
        player.Play(ButtonAudioPlayer.Hook.Press, source, button);
        var clips = new string[3];
        for (int i = 0; i < 3; ++i)
        {
            player.Play(ButtonAudioPlayer.Hook.Unpress, source, button);
            clips[i] = source.clip.name;
        }

        AkPostedEvent posted = Assert.Single(AkSoundEngine.PostedEvents);
        Assert.Equal("Play_UI_Button_Press", posted.EventName);
        Assert.Same(button, posted.GameObject);
        Assert.Equal(3, new System.Collections.Generic.HashSet<string>(clips).Count);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.volume);
    }

    [Fact]
    public void AnUninterruptableEventWaitsForItsClipAndAHookWithoutAnEventPlaysNothing()
    {
        var unpress = ScriptableObject.CreateInstance<AudioEvent>();
        unpress.Interruptable = false;
        unpress.Clips = new[] { new AudioClip("a", 1f), new AudioClip("b", 1f) };
        var player = ScriptableObject.CreateInstance<ButtonAudioPlayer>();
        // Press is listed with a null event. HasHook is still expected to report it, yet playing
        // it sets no clip.
        Set(player, "m_hooks", new[] { (int)ButtonAudioPlayer.Hook.Unpress, (int)ButtonAudioPlayer.Hook.Press });
        Set(player, "m_events", new AudioEvent[] { unpress, null });
        var button = new GameObject("Button");
        AudioSource source = button.AddComponent<AudioSource>();

        player.Play(ButtonAudioPlayer.Hook.Press, source, button);
        AudioClip afterPress = source.clip;
        player.Play(ButtonAudioPlayer.Hook.Unpress, source, button);
        AudioClip first = source.clip;
        // Non-interruptable: while the first one-second clip plays, a second Unpress keeps the
        // same clip.
        player.Play(ButtonAudioPlayer.Hook.Unpress, source, button);
        AudioClip whilePlaying = source.clip;
        // 1.2 s of frames, 60 at 0.02 s, outlasts the clip. With two clips and no repeats, the
        // next play must pick the other one.
        Engine.RunFrames((int)(1.2f / Engine.FrameTime));
        player.Play(ButtonAudioPlayer.Hook.Unpress, source, button);

        Assert.Null(afterPress);
        Assert.Same(first, whilePlaying);
        Assert.NotSame(first, source.clip);
        Assert.True(player.HasHook(ButtonAudioPlayer.Hook.Press));
    }

    [Fact]
    public void SuppressedTagsSilenceErrorsAndHeaderLogs()
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // Log output goes to the console, so it is captured here. The finally block restores the
        // console and clears the suppressed tags, so later tests log normally.
        Console.SetOut(output);
        try
        {
            RALRENORLog.SuppressedTags.Add("#AI#");
            // A header "AI" is written as "#AI#", so this line is suppressed like the error that
            // carries the tag in its text.
            RALRENORDebug.HeaderLogRelease("AI", "spawned {0}", 3);
            RALRENORLog.Error("#AI# lost its target {0}", 7);
            RALRENORDebug.HeaderLogRelease("MM", "rating {0}", 12);
            RALRENORLog.Error("tower {0} has no region", 4);
        }
        finally
        {
            Console.SetOut(console);
            RALRENORLog.SuppressedTags.Clear();
        }

        string log = output.ToString();
        Assert.DoesNotContain("spawned", log);
        Assert.DoesNotContain("lost its target", log);
        // The "MM" header is not suppressed. Its line starts with "#MM#", and the formatted
        // message is followed by " [".
        Assert.Contains("#MM# rating 12 [", log);
        Assert.Contains("tower 4 has no region", log);
    }

    private static void Set(object target, string field, object value)
    {
        // The fields are private to the base class. GetField on the runtime type would not return
        // them, so the lookup goes through BaseType.
        target.GetType().BaseType.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
