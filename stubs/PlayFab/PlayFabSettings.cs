// Stand-in for the PlayFab client SDK settings, and the hidden component that hands the answers of client
// calls back to their callbacks on the next frame (the SDK's PlayFabHttp object does this in Unity).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;

        // Driver: path of a JSON file holding the title data ({"key": "value", …}) that GetTitleData answers
        // with; set by the start. No file: the title has no title data.
        public static string TitleDataPath;
    }

    public class PlayFabHttp : MonoBehaviour
    {
        private struct Pending
        {
            public int Frame;
            public Action Callback;
        }

        private static PlayFabHttp s_instance;
        private static readonly List<Pending> s_pending = new List<Pending>();

        // Queues an answer; it is delivered on a later frame than the one it was queued in.
        internal static void Enqueue(Action callback)
        {
            lock (s_pending)
            {
                s_pending.Add(new Pending { Frame = Time.frameCount, Callback = callback });
            }
            _ensureInstance();
        }

        private static void _ensureInstance()
        {
            if (s_instance != null)
            {
                return;
            }
            GameObject go = new GameObject("_PlayFabGlobalObject");
            DontDestroyOnLoad(go);
            s_instance = go.AddComponent<PlayFabHttp>();
        }

        // Delivers the answers queued on earlier frames; called by the hidden object every frame.
        public static void DeliverPending()
        {
            int frame = Time.frameCount;
            List<Action> due = new List<Action>();
            lock (s_pending)
            {
                for (int i = 0; i < s_pending.Count; i++)
                {
                    if (s_pending[i].Frame < frame)
                    {
                        due.Add(s_pending[i].Callback);
                        s_pending.RemoveAt(i);
                        i--;
                    }
                }
            }
            foreach (Action callback in due)
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        private void Update()
        {
            DeliverPending();
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
