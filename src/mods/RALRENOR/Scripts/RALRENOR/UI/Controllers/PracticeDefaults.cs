/*
 * Holds editor-created default values for a practice match: map, AI faction and difficulty.
 */
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    [CreateAssetMenu(menuName = "RALRENOR/UI/PracticeDefaults")]
    public class PracticeDefaults : ScriptableObject
    {
        public Faction Map;
        public Faction AIFaction;
        public float Difficulty;
    }
}
