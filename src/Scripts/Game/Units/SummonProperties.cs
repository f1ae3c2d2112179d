using RALRENOR.OptNet;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// A summoner's (the Necromancer's) configuration and running state: which minion it raises and in which
    /// formation, how many per summon, the cap on living minions, and the timer between summons. The AI's
    /// simulation reads the configuration of the prefab's component.
    /// </summary>
    public class SummonProperties : MonoBehaviour
    {
        [Header("Configuration")]
        public NetEntity Minion;
        public GameObject Formation;
        public float summonTimer = 10.0f;
        public int minionCountMax = 6;
        public int minionsPerSummon = 3;

        [Header("Running state")]
        public float timeToNextSummon;
        public int currentMinionCount;

        /// <summary>The number of minions the next summon raises: a full summon, or what is left below the cap.</summary>
        public int GetNumMinionsToSpawn()
        {
            return Mathf.Max(0, Mathf.Min(minionsPerSummon, minionCountMax - currentMinionCount));
        }
    }
}
