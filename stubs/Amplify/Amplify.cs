// Stand-in for Amplify Bloom and Amplify Color (camera image effects). Nothing is rendered; settings are kept.
using UnityEngine;

namespace AmplifyBloom
{
    public class AmplifyBloomEffect : MonoBehaviour
    {
        public float OverallIntensity = 0.8f;
        public float OverallThreshold = 0.53f;
    }
}

public class AmplifyColorEffect : MonoBehaviour
{
}
