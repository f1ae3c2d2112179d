/*
 * Shows one name in a queue list, and hides or shows the entry by toggling its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class QueueEntryController : Controller
    {
        public TMP_Text NameText;

        private string m_lastName;

        public string Name
        {
            get { return NameText.text; }
            // Only a value different from the last one set is written. When HideNames is on, the
            // label is blank, so the getter then returns an empty string. Because a repeated value
            // is skipped, changing HideNames on its own does not update a name that is already
            // shown.
            set {
                if( value != m_lastName)
                {
                    m_lastName = value;
                    if (UserInfo.Current.HideNames)
                        NameText.text = "";
                    else
                        NameText.text = value;
                }
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
