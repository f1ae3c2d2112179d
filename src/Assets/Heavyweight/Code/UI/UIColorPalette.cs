/*
 * Snaps every Graphic under a GameObject to the closest colour in this palette.
 */
using RALRENOR.AI;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    // @CTK Exclude Class
    [CreateAssetMenu(menuName = "RALRENOR/UI/UIColorPalette")]
    public partial class UIColorPalette : ScriptableObject
    {
        public Color FindClosest(Color color)
        {
            // Scores each palette colour by its summed absolute RGB difference, ignoring alpha;
            // against (0.5, 0.5, 0.5), the colour (0.4, 0.6, 0.5) scores 0.2.
            return AIUtil.GetMinValue(Colors, c =>
            {
                var diff = c - color;
                return Mathf.Abs(diff.r) + Mathf.Abs(diff.g) + Mathf.Abs(diff.b);
            }).Value;
        }

        public void FixColors(GameObject go)
        {
            var graphics = go.GetComponentsInChildren<Graphic>();
            foreach (var g in graphics)
            {
                var closest = FindClosest(g.color);
                // Alpha is kept from the original so transparency survives the snap;
                // GetComponentsInChildren also includes the object's own Graphic.
                closest.a = g.color.a;
                g.color = closest;
            }
        }
    }
}
