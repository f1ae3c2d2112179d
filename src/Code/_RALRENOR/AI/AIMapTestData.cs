/*
 * Holds editor debug settings for the AI map: toggles for what to draw, a heat-color scale for
 * weights, and the ITestPointGetter that AIMap uses to pick test points.
 * SerializedScriptableObject lets Odin save the interface-typed WeightingFunc and TestPointType
 * fields.
 */
using Sirenix.OdinInspector;
using RALRENOR.Units;
using UnityEngine;

namespace RALRENOR.AI
{
    [CreateAssetMenu(menuName = "RALRENOR/AI/AIMapTestData")]
    public partial class AIMapTestData : SerializedScriptableObject
    {
        [TabGroup("Drawing")]
        public bool DrawAlways;

        [TabGroup("Drawing")]
        public bool DrawCoords;

        [TabGroup("Drawing")]
        public bool DrawAttackRoutes;

        [TabGroup("Drawing")]
        public bool DrawBothSidesPoints;

        [TabGroup("Drawing")]
        public bool DrawFrontOfTowersPos;

        [TabGroup("Drawing")]
        public bool DrawFlow;

        [TabGroup("Drawing")]
        public bool DrawPointIndex;

        [TabGroup("Drawing")]
        public bool DrawBattleSim;

        [TabGroup("Drawing")]
        public bool DrawAllStaticPoints;

        [TabGroup("Drawing")]
        public bool DrawStaticPoints;

        [TabGroup("Drawing")]
        public bool DrawSpheres = true;

        [TabGroup("Drawing")]
        public bool DrawPaths = true;

        [TabGroup("Drawing")]
        public bool DrawBattleNames = true;

        [TabGroup("Drawing")]
        public bool DrawBattleNames2 = true;

        [MinMaxRange(-2, 10)]
        [TabGroup("Weights")]
        public RangedFloat WeightRange;

        [TabGroup("Weights")]
        public bool HideNegative = true;

        [TabGroup("Weights")]
        public int SigFig = 1;

        [TabGroup("Weights")]
        public IWeightingFunc WeightingFunc;

        [TabGroup("Weights")]
        public ITestPointGetter TestPointType;

        /// <summary>
        /// Written by AIMap with the getter's point count before any spawn filtering; ReadOnly only
        /// stops inspector edits.
        /// </summary>
        [TabGroup("Weights")]
        [ReadOnly]
        public int NumPoints;

        public void OnValidate()
        {
            // Failsafe since color list is not being saved
            RestoreHeatColors();
        }

        /// <summary>
        /// MathUtil.GetT splits t into a color index and a fraction; the result blends
        /// HeatColors[index] toward the next color by that fraction.
        /// </summary>
        public Color GetColor(float t)
        {
            MathUtil.GetT(t, HeatColors.Length, out var frac, out var index);

            return Color.Lerp(HeatColors[index], HeatColors[index + 1], frac);
        }

        /// <summary>
        /// This is because the editor overwrite the exisitng values.
        /// </summary>
        private void RestoreHeatColors()
        {
            // Refills the four-color scale of red, yellow, green and blue only when the array is
            // null or empty, leaving edited colors alone.
            if (HeatColors == null || HeatColors.Length == 0)
                HeatColors = new Color[] {Color.red, Color.yellow, Color.green, Color.blue};
        }
    }
}
