/*
 * One stat tile on a codex stat page, with a localized title, a value, and per-level values shown
 * beside star objects. LevelHighlightToggled switches between the single-value view and the star
 * view: while the stars are on, the title and value are off, and the reverse.
 */
using TMPro;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    public class CodexStatController : Controller
    {
        public TMP_Text StatTitle;
        public TMP_Text StatNumber;
        public GameObject[] Stars;
        public TMP_Text[] StarNumbers;
        public GameObject LevelHighlight;

        public void SetStatTitle(string statTitle)
        {
            StatTitle.SetLocTerm(statTitle);
        }

        /// <summary>
        /// Number formatting is left to StringUtil.GetCodexFormattedNumber. asPercent only appends
        /// a percent sign to the formatted text and does not scale the value.
        /// </summary>
        public void SetStatValue(float statValue, bool asPercent = false)
        {
            StatNumber.text = StringUtil.GetCodexFormattedNumber(statValue);
            if (asPercent)
            {
                StatNumber.text += "%";
            }
        }

        public void SetStatValue(string value)
        {
            StatNumber.text = value;
        }

        /// <summary>
        /// starNum indexes StarNumbers directly, so it must be below that array's length. The stat
        /// page writes slot cnt - 1 for level cnt.
        /// </summary>
        public void SetLevelValue(float statValue, int starNum)
        {
            StarNumbers[starNum].text = StringUtil.GetCodexFormattedNumber(statValue);
        }

        public void SetLevelValue(string value, int starNum)
        {
            StarNumbers[starNum].text = value;
        }

        /// <summary>
        /// true shows the stars and hides the title and number; false does the reverse.
        /// </summary>
        public void LevelHighlightToggled(bool toggle)
        {
            StatTitle.gameObject.SetActive(!toggle);
            StatNumber.gameObject.SetActive(!toggle);

            for (int kCnt = 0; kCnt < Stars.Length; kCnt++)
            {
                Stars[kCnt].gameObject.SetActive(toggle);
            }
        }
    }
}
