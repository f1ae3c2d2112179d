using System;
using UnityEngine;

namespace RALRENOR.Units
{
    /// <summary>
    /// The layout of the melee attack slots around a tower (UnitSlots): rings of slots at increasing radii, each
    /// for units whose attack range reaches it, and the entity types that never take a slot.
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/UnitSlotConfig")]
    public class UnitSlotConfig : ScriptableObject
    {
        [Serializable]
        public class SlotRing
        {
            /// <summary>Slots in one turn around the tower.</summary>
            public int NumSlotsPerRing = 8;
            /// <summary>Turns around the tower; each further turn is offset by half a slot.</summary>
            public int TimesAround = 1;
            /// <summary>Largest random change of a slot's radius.</summary>
            public float Noise = 0.05f;
            public float Radius = 0.5f;
            /// <summary>Distance from the tower within which a unit engages through a slot of this ring.</summary>
            public float EngageSlotRadius = 1.0f;
            /// <summary>Share of the way to a slot that must be walkable for the slot to be kept.</summary>
            public float NavMeshGrace = 0.8f;
            /// <summary>The nav mesh agent size whose walkable area the slots are checked against: "Small" or "Medium".</summary>
            public string AgentType = "Small";
            /// <summary>Distance at which a unit counts as standing in its slot.</summary>
            public float DistFromSlot = 0.1f;
            public Color DebugColor = Color.yellow;
        }

        public SlotRing[] Rings = new SlotRing[] { new SlotRing() };
        public EntityType[] IgnoreList = new EntityType[0];
        public bool DrawDebugAlways;
    }
}
