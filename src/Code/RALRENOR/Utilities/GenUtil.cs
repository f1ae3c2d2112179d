/*
 * Collects named float series for graphing in static storage. AddData creates a channel on first
 * use, with a random opaque color, and feeds it a value. Each channel keeps the newest 1024
 * samples, with the newest at index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Util
{
    public class Graph
    {
        public const int MAX_HISTORY = 1024;

        /// <summary>
        /// Shared vertical range for every channel.
        /// </summary>
        public static float YMin = -1.0f;
        public static float YMax =  1.0f;

        public static Dictionary<string, Channel> Channels = new Dictionary<string, Channel>();

        static System.Random r_random = new System.Random();

        public static void AddData(string channel, float f)
        {
            var chan = _getChannel(channel);
            chan.Feed(f);
        }

        static Channel _getChannel(string channel)
        {
            Channel ch = null;
            // Channel names are case-sensitive dictionary keys, and a new channel starts active.
            if (!Channels.TryGetValue(channel, out ch))
                ch = Channels[channel] = new Channel(channel, _randomColor());
            return ch;
        }

        static Color _randomColor()
        {
            return new Color()
                { r = _randFloat(), g = _randFloat(), b = _randFloat(), a = 1 };
        }

        static float _randFloat()
        {
            return (float)r_random.NextDouble();
        }
    }

    public partial class Channel
    {
        [Sirenix.OdinInspector.HideLabel]
        [Sirenix.OdinInspector.HorizontalGroup("c")]
        public bool IsActive;

        [Sirenix.OdinInspector.HorizontalGroup("c")]
        public string Name;

        [Sirenix.OdinInspector.HorizontalGroup("c")]
        public float[] Data;

        public Channel(string name, Color c)
        {
            IsActive = true;
            Data = new float[Graph.MAX_HISTORY];
            Name = name;
            Color = c;
        }

        public void Feed(float val)
        {
            // Shifts all 1023 older samples by one on every call and drops the oldest; feeding 1
            // and then 2 leaves Data[0] = 2 and Data[1] = 1.
            for (int j = Graph.MAX_HISTORY - 1; j >= 1; --j)
            {
                Data[j] = Data[j - 1];
            }

            Data[0] = val;
        }
    }
}
