/*
 * Describes a per-unit AI action whose position and weight come from delegates assigned at
 * runtime. Enabled set to false makes Weight 0 without calling CustomWeight. DebugInfo shows the
 * card when Type is None and the action type otherwise.
 */
using System;
using UnityEngine;
using RALRENOR.Pathfinding;
using RALRENOR.Units;
using UnityEngine.AI;

namespace RALRENOR.AI
{
	/// <summary>
    /// A per unit AI action.
    /// </summary>
    [Serializable]
    public class AIAction : BaseAction
	{
        /// <summary>
        /// Called on every GetPosition, so it must be assigned before then.
        /// </summary>
        public Func<Vector3?> CustomPositioner;
        public Func<float> CustomWeight;

        public bool Enabled = true;

        public override string DebugInfo
        {
            get
            {
                if (Type == ActionType.None)
                    return Card.ToString();
                return Type.ToString();
            }
        }

        public override string ToString()
        {
            return $"card:{Card} r:{DebugInfo}";
        }

        public override Vector3? GetPosition()
        {
            return CustomPositioner();
        }

        public override float Weight
        {
            get
            {
                // Returns early so the delegate is not invoked for a disabled action.
                if (!Enabled)
                    return 0;
                return CustomWeight();
            }
        }
    }
}
