// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: the game imports them but plays no timeline, so
// only the asset types are here, plain.
using System;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
    }
}

namespace UnityEngine.Timeline
{
    /// <summary>A timeline asset; nothing plays here.</summary>
    public class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
    }
}
