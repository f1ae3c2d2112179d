// Stand-in helper (not a Unity type): the services' work that Unity does "at the next frame" (a scene that was
// loaded, a web request that ends, a sound whose clip has run out) is queued here and run at the end of the
// frame (on Engine.FrameEnded).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class ServicesFrame
    {
        private static List<Action> s_pending = new List<Action>();
        private static List<Action> s_running = new List<Action>();

        static ServicesFrame()
        {
            Engine.FrameEnded += EndOfFrame;
        }

        /// <summary>Runs the action at the end of the current frame.</summary>
        public static void AtEndOfFrame(Action action)
        {
            s_pending.Add(action);
        }

        public static void EndOfFrame()
        {
            if (s_pending.Count == 0)
            {
                return;
            }

            // What is queued while these run waits for the following frame.
            List<Action> running = s_pending;
            s_pending = s_running;
            s_running = running;
            try
            {
                for (int i = 0; i < running.Count; i++)
                {
                    try
                    {
                        running[i]();
                    }
                    catch (Exception e)
                    {
                        // As in Unity, an exception in a callback is logged and the frame goes on.
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                running.Clear();
            }
        }
    }
}
