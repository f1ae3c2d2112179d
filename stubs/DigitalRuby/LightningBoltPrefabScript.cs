// Stand-in for Digital Ruby's "Lightning Bolts / Thunder and Lightning" asset: LightningBoltPrefabScript.
// Nothing is drawn. Each trigger records the bolt's start and end points (LastStart/LastEnd, TriggerCount).
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPrefabScript : MonoBehaviour
    {
        public GameObject Source;
        public GameObject Destination;
        public Camera Camera;
        public bool ManualMode;

        public Vector3 LastStart { get; private set; }
        public Vector3 LastEnd { get; private set; }
        public int TriggerCount { get; private set; }

        /// <summary>Fires a bolt from Source to Destination (this object's position stands for a missing end).</summary>
        public virtual void Trigger()
        {
            Vector3 start = Source != null ? Source.transform.position : transform.position;
            Vector3 end = Destination != null ? Destination.transform.position : transform.position;
            Trigger(start, end);
        }

        /// <summary>Fires a bolt between the two points.</summary>
        public virtual void Trigger(Vector3 start, Vector3 end)
        {
            LastStart = start;
            LastEnd = end;
            TriggerCount++;
        }
    }
}
