using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    /// <summary>
    /// One channel toggle of the text chat (the global channel or the current arena's): shows the channel's
    /// name and, when the toggle is switched on, has the ChatController show that channel.
    /// </summary>
    public class ChannelSelector : MonoBehaviour
    {
        public string Channel { get; private set; }

        private Toggle m_toggle;

        public void SetChannel(string channelName)
        {
            Channel = channelName;

            TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null)
            {
                label.text = channelName;
            }
            else
            {
                Text text = GetComponentInChildren<Text>(true);
                if (text != null)
                {
                    text.text = channelName;
                }
            }

            _listen();
        }

        public void Awake()
        {
            _listen();
        }

        private void _listen()
        {
            if (m_toggle != null)
            {
                return;
            }

            m_toggle = GetComponentInParent<Toggle>();
            if (m_toggle != null)
            {
                m_toggle.onValueChanged.AddListener(_onToggleChanged);
            }
        }

        private void _onToggleChanged(bool isOn)
        {
            if (isOn && !string.IsNullOrEmpty(Channel) && ChatController.HasInstance)
            {
                ChatController.Instance.ShowChannel(Channel);
            }
        }
    }
}
