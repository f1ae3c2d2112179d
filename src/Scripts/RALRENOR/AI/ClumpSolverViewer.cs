/*
 * Shows a two-dimensional bool grid in the Odin inspector as a table, whose cell drawer returns
 * each value unchanged.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.AI
{
    public class ClumpSolverViewer : SerializedMonoBehaviour
    {
        [TableMatrix(DrawElementMethod = "DrawElement")]
        public bool[,] Test;

        static bool DrawElement(Rect rect, bool value)
        {
            return value;
        }
    }
}
