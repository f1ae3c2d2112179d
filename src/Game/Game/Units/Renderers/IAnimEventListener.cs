namespace RALRENOR.Units.Renderers
{
    /// <summary>
    /// Receives the named animation events (meleeAttack, attackFinished, projectileReleased, …) of the unit
    /// renderer it registered with through IUnitRenderer.AddAnimEventListener.
    /// </summary>
    public interface IAnimEventListener
    {
        void EventTriggered(string eventName);
    }
}
