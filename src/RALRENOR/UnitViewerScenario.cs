using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// A preset scenario for the unit-viewer sandbox, which UnitViewerState can hold to start with
    /// (UnitViewerState.AutoScenario). The unit viewer reads nothing from it yet.
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/UnitViewerScenario")]
    public class UnitViewerScenario : ScriptableObject
    {
    }
}
