// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): the camera layer's
// anti-aliasing mode and the SMAA settings type. Nothing is rendered; settings are kept.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }

    [System.Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
    }
}
