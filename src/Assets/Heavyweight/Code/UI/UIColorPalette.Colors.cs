using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.UI
{
    public partial class UIColorPalette
    {
        /// <summary>
        /// The palette's colours; FindClosest picks among them. An asset sets its own; by default the
        /// black and red ink the scroll UI asks for, and white.
        /// </summary>
        public List<Color> Colors = new List<Color> { Color.black, Color.red, Color.white };
    }
}
