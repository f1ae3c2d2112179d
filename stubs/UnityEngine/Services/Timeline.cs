// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: the game imports them but plays no timeline, so
// only the director and asset types are here, plain: no playback; time advances with game time while playing,
// and the played/stopped events fire on Play and Stop.
using System;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
    }
}

namespace UnityEngine.Timeline
{
    /// <summary>A timeline with no tracks here; its duration can be set so a director plays for that long.</summary>
    public class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
    }
}
