/*
 * Holds inspector settings for trying out a reward card: a chooser widget, a faction, a test level
 * and a team colour.
 */
using UnityEngine;
namespace RALRENOR.UI.Controllers
{
    public class RewardCardTester : MonoBehaviour
    {
        public ChooserWidgetElement Widget;
        public Faction Faction;
        public int TestLevel;
        public Color TeamColor = Color.red;
    }
}
