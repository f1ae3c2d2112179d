using UnityEngine;

namespace RALRENOR.UI
{
    public partial class MatchInfoText
    {
        /// <summary>Colour of the 3D timer digits from ten seconds up (the last nine count down in red).</summary>
        public Color TimerColor = Color.white;
    }
}
