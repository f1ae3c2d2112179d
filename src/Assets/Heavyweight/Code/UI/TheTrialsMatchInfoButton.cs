/*
 * Holds references to one match entry's images and text fields, plus an Index, for other code to
 * fill in; it has no logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR
{
    //@CTK Exclude Class
    public class TheTrialsMatchInfoButton : MonoBehaviour
    {
        public Image Background;
        public Image BackgroundFill;
        public TextMeshProUGUI MatchNum;
        public TextMeshProUGUI Info;
        public TextMeshProUGUI Score;
        public Image[] Stars;
        public int Index;
    }
}
