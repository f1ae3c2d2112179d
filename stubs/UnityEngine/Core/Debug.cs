// Stand-in for the Unity engine: Debug, writing to the console; drawing calls have no output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static bool developerConsoleVisible { get; set; }

        // The stand-in's own: errors and exceptions logged so far (the tests and the start read it).
        public static int ErrorCount { get; private set; }

        // The stand-in's own: when false, only warnings and errors reach the console.
        public static bool LogToConsole { get; set; } = true;

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogFormat(Object context, string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning: ", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning: ", string.Format(format, args));
        }

        public static void LogWarningFormat(Object context, string format, params object[] args)
        {
            Write("Warning: ", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            ErrorCount++;
            Write("Error: ", message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            ErrorCount++;
            Write("Exception: ", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void LogAssertion(object message)
        {
            LogError(message);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
                LogError("Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
                LogError(message);
        }

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
                LogError(string.Format(format, args));
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        public static void Break()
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
