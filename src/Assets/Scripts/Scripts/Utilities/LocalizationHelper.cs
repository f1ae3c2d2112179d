/*
 * ColorUnlocalized marks every loaded TextMeshProUGUI text: magenta when it has no I2 Localize
 * component, green when it is localized but contains lowercase letters and its font style does not
 * force uppercase.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Util
{
    public class LocalizationHelper : MonoBehaviour
    {
        [TypeReferences.ClassExtends(typeof(MonoBehaviour))]
        public List<TypeReferences.ClassTypeReference> Types;

        public static void ColorUnlocalized()
        {
            var texts = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>();
            foreach (var text in texts)
            {
                if (text.GetComponent<I2.Loc.Localize>() == null)
                {
                    text.color = Color.magenta;
                }
                else if (text.text.ToUpper() != text.text && (text.fontStyle & TMPro.FontStyles.UpperCase) == 0)
                {
                    text.color = Color.green;
                }
            }
        }
    }
}
