using UnityEngine;
using TMPro;
using VRTK;

namespace RALRENOR
{
    public class RALRENOR_ObjectTooltip : VRTK_ObjectTooltip
    {
        protected override void SetText(string name)
        {
            // Needs a child at TooltipCanvas/<name> carrying a TMP_Text.
            var text = this.transform.Find("TooltipCanvas/" + name).GetComponent<TMP_Text>();
            //Put material in manually because having it be in the "Resources" folder so it can loaded by default has more cons than pros
            text.material = Resources.Load("UIText") as Material;
            // Escaped \n sequences typed in the inspector become real line breaks.
            text.text = displayText.Replace ("\\n", "\n");
            text.color = fontColor;
            text.fontSize = fontSize;
        }
    }
}
