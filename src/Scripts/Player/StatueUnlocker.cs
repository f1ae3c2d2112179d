using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// Places in the realm the statues (StatueData) that the current player has unlocked by level.
    /// The local Player asks for them once, when it is set up.
    /// </summary>
    public class StatueUnlocker : MonoBehaviour
    {
        public StatueData StatueData;

        /// <summary>
        /// Where each statue stands: locator i holds StatueData.StatueList[i]; a statue without a locator stands under this object.
        /// </summary>
        public Transform[] StatueLocators;

        private readonly List<GameObject> m_statues = new List<GameObject>();

        public bool StatuesCreated { get; private set; }

        public void CreateStatues()
        {
            if (StatuesCreated)
            {
                return;
            }

            PlayerProfile profile = PlayerProfile.CurrentPlayer;
            if (profile == null || StatueData == null || StatueData.StatueList == null)
            {
                return;
            }

            for (int i = 0; i < StatueData.StatueList.Count; i++)
            {
                StatueData.StatueAndLevel statue = StatueData.StatueList[i];
                if (statue == null || statue.StatuePrefab == null || profile.IsLevelLocked(statue.UnlockLevel))
                {
                    continue;
                }

                Transform parent = transform;
                if (StatueLocators != null && i < StatueLocators.Length && StatueLocators[i] != null)
                {
                    parent = StatueLocators[i];
                }

                m_statues.Add(Instantiate(statue.StatuePrefab, parent));
            }

            StatuesCreated = true;
        }
    }
}
