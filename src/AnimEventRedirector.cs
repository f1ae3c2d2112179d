using UnityEngine;

// This is just here for backwards compatibility with existing assets
// Need to redirect animevents to the unit
public class AnimEventRedirector : MonoBehaviour
{
    public RALRENOR.Units.Renderers.BasicUnitRenderer UnitRenderer;

    /// <summary>
    /// Unity animation events call this by method name, so renaming it breaks existing clips.
    /// </summary>
    protected virtual void _onAnimEventTriggered( string eventName )
    {
        UnitRenderer.OnAnimEventTriggered(eventName);
    }
}
