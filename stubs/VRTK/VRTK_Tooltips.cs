// Stand-in for VRTK 3.x (VR Toolkit): object tooltips and the controller tooltip set. Tooltip texts are written
// into the tooltip's canvas texts ("TooltipCanvas/UITextFront" and "UITextReverse") when reset; nothing is
// drawn. The controller tooltips find their child tooltips by name (TriggerTooltip, GripTooltip, …).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VRTK
{
    public class VRTK_ObjectTooltip : MonoBehaviour
    {
        public string displayText;
        public int fontSize = 14;
        public float lineWidth = 0.001f;
        public Color fontColor = Color.black;
        public Color containerColor = Color.black;
        public Color lineColor = Color.black;

        /// <summary>Re-applies the text, colours and line settings.</summary>
        public virtual void ResetTooltip()
        {
            // Only the two canvas texts get the text, font colour and font size; containerColor,
            // lineColor and lineWidth are not applied and no line is drawn. VRTK also sizes and
            // colours the container and draws the line.
            SetText("UITextFront");
            SetText("UITextReverse");
        }

        protected virtual void SetText(string name)
        {
            Transform textTransform = transform.Find("TooltipCanvas/" + name);
            if (textTransform == null)
            {
                return;
            }
            Text tmpText = textTransform.GetComponent<Text>();
            if (tmpText == null)
            {
                return;
            }
            tmpText.text = displayText == null ? "" : displayText.Replace("\\n", "\n");
            tmpText.color = fontColor;
            tmpText.fontSize = fontSize;
        }
    }

    public class VRTK_ControllerTooltips : MonoBehaviour
    {
        public enum TooltipButtons
        {
            None,
            TriggerTooltip,
            GripTooltip,
            TouchpadTooltip,
            TouchpadTwoTooltip,
            ButtonOneTooltip,
            ButtonTwoTooltip,
            StartMenuTooltip
        }

        public string triggerText;
        public string gripText;
        public string touchpadText;
        public string touchpadTwoText;
        public string buttonOneText;
        public string buttonTwoText;
        public string startMenuText;
        public Color tipBackgroundColor = Color.black;
        public Color tipTextColor = Color.white;
        public Color tipLineColor = Color.black;

        protected bool overallState = true;
        protected readonly Dictionary<TooltipButtons, VRTK_ObjectTooltip> buttonTooltips = new Dictionary<TooltipButtons, VRTK_ObjectTooltip>();

        /// <summary>Re-reads the texts into the child tooltips; tooltips with no text are hidden.</summary>
        public virtual void ResetTooltip()
        {
            InitialiseTips();
        }

        /// <summary>Shows or hides one tooltip, or all that have a text when element is None.</summary>
        public virtual void ToggleTips(bool state, TooltipButtons element = TooltipButtons.None)
        {
            if (buttonTooltips.Count == 0)
            {
                InitialiseTips();
            }
            if (element == TooltipButtons.None)
            {
                overallState = state;
                foreach (KeyValuePair<TooltipButtons, VRTK_ObjectTooltip> pair in buttonTooltips)
                {
                    if (pair.Value != null && !string.IsNullOrEmpty(_textFor(pair.Key)))
                    {
                        pair.Value.gameObject.SetActive(state);
                    }
                }
                return;
            }
            VRTK_ObjectTooltip tooltip;
            if (buttonTooltips.TryGetValue(element, out tooltip) && tooltip != null)
            {
                tooltip.gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// No tooltip's line is aimed at a controller button here. VRTK also points each tooltip's
        /// line at the matching button's attach point on the controller.
        /// </summary>
        protected virtual void InitialiseTips()
        {
            buttonTooltips.Clear();
            VRTK_ObjectTooltip[] tooltips = GetComponentsInChildren<VRTK_ObjectTooltip>(true);
            for (int i = 0; i < tooltips.Length; i++)
            {
                VRTK_ObjectTooltip tooltip = tooltips[i];
                TooltipButtons button = _buttonFor(tooltip.name);
                if (button == TooltipButtons.None)
                {
                    continue;
                }
                buttonTooltips[button] = tooltip;
                string tipText = _textFor(button) ?? "";
                tooltip.displayText = tipText;
                tooltip.containerColor = tipBackgroundColor;
                tooltip.fontColor = tipTextColor;
                tooltip.lineColor = tipLineColor;
                tooltip.ResetTooltip();
                if (tipText.Trim().Length == 0)
                {
                    tooltip.gameObject.SetActive(false);
                }
            }
        }

        private static TooltipButtons _buttonFor(string objectName)
        {
            string key = (objectName ?? "").Replace("Tooltip", "").ToLowerInvariant();
            switch (key)
            {
                case "trigger": return TooltipButtons.TriggerTooltip;
                case "grip": return TooltipButtons.GripTooltip;
                case "touchpad": return TooltipButtons.TouchpadTooltip;
                case "touchpadtwo": return TooltipButtons.TouchpadTwoTooltip;
                case "buttonone": return TooltipButtons.ButtonOneTooltip;
                case "buttontwo": return TooltipButtons.ButtonTwoTooltip;
                case "startmenu": return TooltipButtons.StartMenuTooltip;
                default: return TooltipButtons.None;
            }
        }

        private string _textFor(TooltipButtons button)
        {
            switch (button)
            {
                case TooltipButtons.TriggerTooltip: return triggerText;
                case TooltipButtons.GripTooltip: return gripText;
                case TooltipButtons.TouchpadTooltip: return touchpadText;
                case TooltipButtons.TouchpadTwoTooltip: return touchpadTwoText;
                case TooltipButtons.ButtonOneTooltip: return buttonOneText;
                case TooltipButtons.ButtonTwoTooltip: return buttonTwoText;
                case TooltipButtons.StartMenuTooltip: return startMenuText;
                default: return null;
            }
        }
    }
}
