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
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
    }

    [System.Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality
        {
            Low,
            Medium,
            High
        }

        public Quality quality = Quality.High;
    }
}
