// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): ChatChannel, the messages of a channel as this
// client received them. The game's copy adds TimeStampsEnabled: ToStringMessages then shows each message's
// time. The game publishes messages as "[hh:mm]/RRGGBB/text" (time, name colour, text); those are shown as
// the coloured sender name and the text, with their own time when time stamps are on.
using System;
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();
        public int MessageLimit;
        public bool TimeStampsEnabled;

        private readonly List<DateTime> m_times = new List<DateTime>();

        public ChatChannel(string name)
        {
            Name = name;
        }

        public bool IsPrivate { get; protected internal set; }

        public void Add(string sender, object message)
        {
            Senders.Add(sender);
            Messages.Add(message);
            m_times.Add(DateTime.Now);
            TruncateMessages();
        }

        public void Add(string[] senders, object[] messages)
        {
            for (int i = 0; i < senders.Length && i < messages.Length; i++)
            {
                Senders.Add(senders[i]);
                Messages.Add(messages[i]);
                m_times.Add(DateTime.Now);
            }
            TruncateMessages();
        }

        public void TruncateMessages()
        {
            if (MessageLimit <= 0 || Messages.Count <= MessageLimit)
            {
                return;
            }
            int excess = Messages.Count - MessageLimit;
            Senders.RemoveRange(0, excess);
            Messages.RemoveRange(0, excess);
            m_times.RemoveRange(0, excess);
        }

        /// <summary>One line per message: "sender: message", prefixed with its time when TimeStampsEnabled.</summary>
        public string ToStringMessages()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Messages.Count; i++)
            {
                string stamp = "[" + m_times[i].ToString("hh:mm") + "]";
                string colour = null;
                string text = Messages[i] == null ? string.Empty : Messages[i].ToString();
                ParseGameMessage(ref stamp, ref colour, ref text);
                if (TimeStampsEnabled)
                {
                    sb.Append(stamp).Append(' ');
                }
                if (colour != null)
                {
                    sb.Append("<color=#").Append(colour).Append('>').Append(Senders[i]).Append("</color>");
                }
                else
                {
                    sb.Append(Senders[i]);
                }
                sb.Append(": ").Append(text).Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>Splits "[time]/RRGGBB/text" into its parts; other messages are left as they are.</summary>
        private static void ParseGameMessage(ref string stamp, ref string colour, ref string text)
        {
            int first = text.IndexOf('/');
            if (first < 2 || text[0] != '[' || text[first - 1] != ']')
            {
                return;
            }
            int second = text.IndexOf('/', first + 1);
            if (second < 0)
            {
                return;
            }
            string hex = text.Substring(first + 1, second - first - 1);
            if (hex.Length != 6 && hex.Length != 8)
            {
                return;
            }
            foreach (char c in hex)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return;
                }
            }
            stamp = text.Substring(0, first);
            colour = hex;
            text = text.Substring(second + 1);
        }
    }
}
