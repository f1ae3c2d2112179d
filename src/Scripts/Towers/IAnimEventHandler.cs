using UnityEngine;

namespace RALRENOR {
/// <summary>
/// Receives an animation event that an Animator raised on a child object and AnimEventProxy relayed.
/// </summary>
public interface IAnimEventHandler
{
    void _onAnimEventTriggered(AnimationEvent animationEvent);
}
}
