/*
 * Debug logging helpers plus a file-change watcher. Logger keeps up to 200 timestamped messages
 * with stack traces for viewing in the Odin inspector. DebugLogLogger prints to the Unity console,
 * and CachedLogger buffers messages and later replays them to another logger or joins them into
 * one string. FileReloader re-reads a file whenever its last write time changes and passes the
 * text to a callback.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using UnityEngine;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

namespace RALRENOR.Util
{
    #region LOGGING

    [Serializable]
    public class Logger
    {
        [Serializable]
        public class LogEntry
        {
            /// <summary>
            /// The inline Trace button flips m_showTrace, which shows or hides the Trace text area
            /// below.
            /// </summary>
            [LabelWidth(50)]
            [InlineButton("_toggleTrace", "Trace")]
            public string Message;

            void _toggleTrace()
            {
                m_showTrace = !m_showTrace;
            }

            [ShowIf("m_showTrace", true)]
            [TextArea(3, 10)]
            public string Trace;

            bool m_showTrace = false;
        }

        public static Logger CurrentLogger = null;

        public List<LogEntry> Logs = new List<LogEntry>();

        /// <summary>
        /// Marked Conditional("DEBUG"), so calls to it are removed entirely when DEBUG is not
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void Log(string s)
        {
            // Capped at 200 entries; later messages are dropped silently.
            if (Logs.Count < 200)
            {
                // Appends seconds since startup, for example "hit t:12.5".
                s = s + " t:" + Time.realtimeSinceStartup;
                var trace = new System.Diagnostics.StackTrace();
                var entry = new LogEntry() {Message = s, Trace = trace.ToString()};
                Logs.Add(entry);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static public void LogToCurrent(string s)
        {
        }
    }

    public static class ILoggerExtensions
    {
        /// <summary>
        /// Treats o as a format string, so Log("hp {0}", 5) passes "hp 5" to the logger.
        /// </summary>
        public static void Log(this ILogger logger, object o, params object[] args)
        {
            var s = string.Format(o.ToString(), args);
            logger.Log(s);
        }
    }

    public class DebugLogLogger : ILogger
    {
        readonly string m_header;

        public DebugLogLogger(string header = null)
        {
            m_header = header;
        }

        public void Log(object o)
        {
            // Prints only when m_header.NotEmpty() returns false; the header text is never added
            // to the message.
            if (!m_header.NotEmpty())
                Debug.Log(o);
        }
    }

    public class CachedLogger : ILogger
    {
        readonly ILogger m_logger;

        public CachedLogger(ILogger logger)
        {
            m_logger = logger;
        }

        List<string> m_logs = new List<string>();
        public void Log(object o)
        {
            // Stored as strings at once, so later changes to o do not affect the buffered text.
            m_logs.Add(o.ToString());
        }

        public void Print()
        {
            foreach(var s in m_logs)
                m_logger.Log(s);
        }

        public string GetString()
        {
            // Ends each entry with a newline, so ["a", "b"] gives "a\nb\n".
            string logs = "";
            foreach(var s in m_logs)
                logs += s + "\n";
            return logs;
        }
    }

    public class FileLogger : ILogger
    {
        public string Filename { get; private set; }
        
        public FileLogger(string filePrefix)
        {
            
        }

        public FileLogger(string filePrefix, params IFileLogger[] postfixLoggers)
        {
            
        }

        public FileLogger(string filePrefix, params Func<string>[] postfixFunctions)
        {

        }

        public void Log(object o)
        {

        }

        [System.Diagnostics.Conditional("FILE_LOG")]
        public void LogLine(object o)
        {

        }
        
        [System.Diagnostics.Conditional("FILE_LOG")]
        public void OpenLogFile()
        {

        }

        public static void OpenLogFile(string filename)
        {
            
        }
    }

    #endregion

    #region DEBUG_MENU_ATTRIBUTES
    public class FileReloader
    {
        readonly string m_fileName;
        DateTime m_lastWriteTime;

        public FileReloader(string fileName)
        {
            m_fileName = fileName;
            // MinValue makes the first Check on an existing file always load it.
            m_lastWriteTime = DateTime.MinValue;
        }

        public void Check(Action<string> onLoad)
        {
            if(System.IO.File.Exists(m_fileName))
            {
                var lastWriteTime = System.IO.File.GetLastWriteTime(m_fileName);
                // Any change in write time, including one to an earlier time, triggers a reload; a
                // missing file does nothing.
                if( lastWriteTime != m_lastWriteTime )
                {
                    m_lastWriteTime = lastWriteTime;
                    var text = System.IO.File.ReadAllText(m_fileName);
                    onLoad(text);
                }
            }
        }
    }
    #endregion

}
