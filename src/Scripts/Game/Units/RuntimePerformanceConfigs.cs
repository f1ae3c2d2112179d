using System;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// Per-platform performance switches: the desktop set, and a lighter set for mobile (standalone headset)
    /// platforms. GetConfig returns the one of the platform the game runs on.
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/RuntimePerformanceConfigs")]
    public class RuntimePerformanceConfigs : SingletonScriptableObject<RuntimePerformanceConfigs>
    {
        [Serializable]
        public class Config
        {
            /// <summary>The shattered spike an Ice Golem leaves behind; none on platforms that can't afford it.</summary>
            public GameObject IceGolemBrokenSpike;
        }

        public Config Desktop = new Config();
        public Config Mobile = new Config();

        public Config GetConfig()
        {
            return Application.isMobilePlatform ? Mobile : Desktop;
        }
    }
}
