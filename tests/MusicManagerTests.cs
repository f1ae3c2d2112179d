// Match music — Play(Category) posts the category's Wwise event (the start's music manager's), crossfading out the
// one before; Stop.
using UnityEngine;
using Xunit;

public class MusicManagerTests
{
    private readonly MusicManager m_music;

    public MusicManagerTests()
    {
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        AkSoundEngine.EventActions.Clear();
        m_music = new GameObject("Music").AddComponent<MusicManager>();
        Ambient.Music(m_music); // the events the start's systems give it
    }

    [Fact]
    public void WarMusicGivesWayToWinMusicWithTheCrossfade()
    {
        // MusicManager.Instance resolves to the component built in the constructor, as the Win
        // event is asserted to have been posted on m_music's GameObject. Each Play fades out the
        // music before it with the new call's fade, not the old one's: War started with 2 s, but
        // Win's 1 s becomes the War stop action's 1000 ms transition.
        MusicManager.Instance.Play(MusicManager.Category.War, 2f);
        MusicManager.Instance.Play(MusicManager.Category.Win, 1f);

        // Both events are posted in call order. The fade shows up only as a separate stop action
        // on the earlier event, not as a change to the posted events.
        Assert.Equal(new[] { "Play_Music_War", "Play_Music_Win" }, AkSoundEngine.PostedEvents.ConvertAll(e => e.EventName).ToArray());
        Assert.Same(m_music.gameObject, AkSoundEngine.PostedEvents[1].GameObject);
        AkPostedEvent stop = Assert.Single(AkSoundEngine.EventActions);
        Assert.Equal("Play_Music_War", stop.EventName);
        Assert.Equal(AkActionOnEventType.AkActionOnEventType_Stop, stop.Action);
        Assert.Equal(1000, stop.TransitionDuration);
        Assert.Equal(MusicManager.Category.Win, MusicManager.Instance.LastMusicPlaying);
    }

    [Fact]
    public void EachCategoryPostsItsOwnEvent()
    {
        var categories = new[]
        {
            MusicManager.Category.Peacetime, MusicManager.Category.PrepareForWar, MusicManager.Category.War,
            MusicManager.Category.Win, MusicManager.Category.Lost, MusicManager.Category.SuddenDeath
        };
        foreach (var category in categories)
        {
            m_music.Play(category);
        }

        Assert.Equal(new[] { "Play_Music_Peacetime", "Play_Music_PrepareForWar", "Play_Music_War", "Play_Music_Win", "Play_Music_Lost", "Play_Music_SuddenDeath" },
            AkSoundEngine.PostedEvents.ConvertAll(e => e.EventName).ToArray());
    }

    [Fact]
    public void StopFadesOutOnlyMusicThatWasStarted()
    {
        // Stop with nothing started records no event action at all, so the count taken before Play
        // must be zero.
        m_music.Stop();
        int actionsBeforePlay = AkSoundEngine.EventActions.Count;
        m_music.Play(MusicManager.Category.Peacetime);
        // This Stop passes no fade, yet its stop action on the Peacetime event carries a 500 ms
        // transition.
        m_music.Stop();

        Assert.Equal(0, actionsBeforePlay);
        AkPostedEvent stop = Assert.Single(AkSoundEngine.EventActions);
        Assert.Equal("Play_Music_Peacetime", stop.EventName);
        Assert.Equal(500, stop.TransitionDuration);
    }
}
