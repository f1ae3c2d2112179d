using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// A fixed arrangement of slots that cards (ChooserWidgetVR) or codex buttons and stats are placed into:
    /// the primary row and the secondary row. Callers pick the layout whose slot counts fit what they show.
    /// </summary>
    public class MenuLayout : MonoBehaviour
    {
        public Transform[] PrimarySlots = new Transform[0];
        public Transform[] SecondarySlots = new Transform[0];
    }
}
