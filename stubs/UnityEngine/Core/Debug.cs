// Stand-in for the Unity engine: Debug, writing to the console; drawing calls have no output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // The stand-in's own: errors and exceptions logged so far (the tests and the start read it).
        public static int ErrorCount { get; private set; }

        // The stand-in's own: when false, only warnings and errors reach the console.
        public static bool LogToConsole { get; set; } = true;

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning: ", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            ErrorCount++;
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            ErrorCount++;
            Write("Exception: ", exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(string prefix, object message)
        {
            if (prefix.Length == 0 && !LogToConsole)
                return;
            Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}
