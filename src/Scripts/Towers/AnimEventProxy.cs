using UnityEngine;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.OptNet;

namespace RALRENOR {
/// <summary>
/// Used for events being triggered by Animation called on child animator component
/// </summary>
public class AnimEventProxy : MonoBehaviour, IAnimEventHandler
{
    /// <summary>
    /// Must be assigned before the animator fires an event; a null Proxy throws.
    /// </summary>
    public IAnimEventHandler Proxy;
    public void _onAnimEventTriggered(AnimationEvent eventName)
    {
        Proxy._onAnimEventTriggered(eventName);
    }
}
}
