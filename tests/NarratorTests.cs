// The narrator plays hooks (Wwise events or clips) or Wwise events, announces mana costs,
// and picks the match-up comment for two factions.
using System.Reflection;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.UI;
using UnityEngine;
using Xunit;
using Hook = RALRENOR.Audio.NarratorAudioPlayer.Hook;

public class NarratorTests
{
    private readonly Narrator m_narrator;
    private readonly NarratorAudioPlayer m_player;

    public NarratorTests()
    {
        // The engine and the recorded Wwise events are shared between tests, so each test starts
        // by clearing them; otherwise Assert.Single and Assert.Empty would see lines posted by an
        // earlier test.
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        var go = new GameObject("Narrator");
        m_narrator = go.AddComponent<Narrator>();
        // The source and player are set by hand. Clip hooks play through this AudioSource, while
        // Wwise hooks post on this GameObject.
        m_narrator.AudioSource = go.AddComponent<AudioSource>();
        m_player = ScriptableObject.CreateInstance<NarratorAudioPlayer>();
        m_narrator.AudioPlayer = m_player;
    }

    // The hook table is serialized data set in the inspector.
    private void SetHooks(Hook[] hooks, AudioEvent[] events)
    {
        // The table is two parallel arrays on the AudioPlayer base type: the hook stored as an int
        // at index i plays events[i]. Both fields are private, so reflection writes them.
        int[] ids = System.Array.ConvertAll(hooks, h => (int)h);
        typeof(AudioPlayer).GetField("m_hooks", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_player, ids);
        typeof(AudioPlayer).GetField("m_events", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_player, events);
    }

    [Fact]
    public void HookPlaysItsMappedWwiseEventOnTheNarrator()
    {
        // After the line table is filled, Play goes through Narrator.Instance, which resolves to
        // the component made in the constructor.
        Ambient.NarratorLines(m_player); // the lines the start's narrator has

        Narrator.Instance.Play(Hook.YouWon);

        AkPostedEvent posted = Assert.Single(AkSoundEngine.PostedEvents);
        Assert.Equal("Play_VO_YouWon", posted.EventName);
        Assert.Same(m_narrator.gameObject, posted.GameObject);
    }

    [Fact]
    public void ClipHookPlaysOnTheNarratorSourceAndUnmappedHooksStaySilent()
    {
        var clip = AudioClip.Create("round1", 44100, 1, 44100, false);
        var clipEvent = ScriptableObject.CreateInstance<AudioEvent>();
        clipEvent.Clips = new[] { clip };
        // With min and max equal, the chosen volume is exactly 0.5, which is what the source's
        // volume is checked against.
        clipEvent.Volume = new RangedFloat { MinValue = 0.5f, MaxValue = 0.5f };
        // Round2 is listed with a null event and Round3 is not listed at all. Neither plays a clip
        // or posts an event, so the source ends holding Round1's clip.
        SetHooks(new[] { Hook.Round1, Hook.Round2 }, new[] { clipEvent, null });

        m_narrator.Play(Hook.Round2);
        m_narrator.Play(Hook.Round3);
        m_narrator.Play(Hook.Round1);

        Assert.Same(clip, m_narrator.AudioSource.clip);
        Assert.Equal(0.5f, m_narrator.AudioSource.volume);
        Assert.True(m_narrator.AudioSource.isPlaying);
        Assert.Empty(AkSoundEngine.PostedEvents);
        // HasHook reports only whether the hook is in the table. It returns true for Round2 even
        // though its event is null.
        Assert.True(m_player.HasHook(Hook.Round2));
        Assert.False(m_player.HasHook(Hook.Round3));
    }

    [Fact]
    public void ManaCostSetsTheCardAndNumberSwitchesBeforeAnnouncing()
    {
        // Both switches are set on the narrator's object before the single cost event is posted.
        // The number "3" becomes the switch value "_3".
        m_narrator.PlayManaCost("Knight", "3");

        Assert.Equal("Knight", AkSoundEngine.GetSwitchState("Mana_Item", m_narrator.gameObject));
        Assert.Equal("_3", AkSoundEngine.GetSwitchState("Mana_Number", m_narrator.gameObject));
        Assert.Equal("Play_VO_Mana_Cost", Assert.Single(AkSoundEngine.PostedEvents).EventName);
    }

    [Fact]
    public void MatchUpCommentFitsBothFactionsInOrder()
    {
        // The first faction comes first in the hook, so Human then Undead gives HumanVsUndead,
        // while Undead then Human gives UndeadVsHuman.
        Assert.Equal(Hook.HumanVsHuman, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Human, Faction.Human));
        Assert.Equal(Hook.HumanVsUndead, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Human, Faction.Undead));
        Assert.Equal(Hook.HumanVsDemon, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Human, Faction.Demon));
        Assert.Equal(Hook.UndeadVsHuman, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Undead, Faction.Human));
        Assert.Equal(Hook.UndeadVsUndead, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Undead, Faction.Undead));
        Assert.Equal(Hook.UndeadVsDemon, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Undead, Faction.Demon));
        Assert.Equal(Hook.DemonVsHuman, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Demon, Faction.Human));
        Assert.Equal(Hook.DemonVsUndead, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Demon, Faction.Undead));
        Assert.Equal(Hook.DemonVsDemon, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Demon, Faction.Demon));
        // The one pair tried outside the nine, Neutral against Demon, yields HumanVsUndead.
        Assert.Equal(Hook.HumanVsUndead, NarratorAudioPlayer.GetFactionChoiceHook(Faction.Neutral, Faction.Demon));
    }
}
