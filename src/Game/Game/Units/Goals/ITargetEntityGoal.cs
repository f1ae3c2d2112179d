using RALRENOR.Entities;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// A goal that moves toward or attacks one entity: the unit re-paths to it and the AI's snapshot copies it.
    /// </summary>
    public interface ITargetEntityGoal
    {
        Entity Target { get; }
    }
}
