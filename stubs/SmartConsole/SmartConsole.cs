// Stand-in for SmartConsole, an in-game developer console (global namespace): a registry of named commands.
// ExecuteLine (driver: what the console's window does with a typed line on Enter) echoes the line and runs the
// command named by its first word, passing the whole line as its parameters; what the console prints goes to Debug.Log. The console's window is never shown here,
// so IsOpen() is false.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmartConsole : MonoBehaviour
{
    public delegate void ConsoleCommandFunction(string parameters);

    public class Command
    {
        public string m_name;
        public string m_paramsExample = "";
        public string m_help = "(no description)";
        public ConsoleCommandFunction m_callback;
    }

    private static readonly SortedDictionary<string, Command> s_commands = new SortedDictionary<string, Command>(StringComparer.Ordinal);
    private static readonly List<string> s_outputHistory = new List<string>();
    private static bool s_isOpen;

    public static bool IsOpen()
    {
        return s_isOpen;
    }

    public static void RegisterCommand(string name, string exampleUsage, string helpDescription, ConsoleCommandFunction callback)
    {
        Command command = new Command
        {
            m_name = name,
            m_paramsExample = exampleUsage ?? "",
            m_help = string.IsNullOrEmpty(helpDescription) ? "(no description)" : helpDescription,
            m_callback = callback
        };
        s_commands[name] = command;
    }

    public static void RegisterCommand(string name, string helpDescription, ConsoleCommandFunction callback)
    {
        RegisterCommand(name, "", helpDescription, callback);
    }

    public static void UnregisterCommand(string name)
    {
        s_commands.Remove(name);
    }

    // Echoes the line, then runs the command named by its first word; the callback gets the whole line.
    public static void ExecuteLine(string inputLine)
    {
        if (string.IsNullOrEmpty(inputLine))
        {
            return;
        }
        string line = inputLine.Trim();
        if (line.Length == 0)
        {
            return;
        }
        WriteLine("> " + line);
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Command command;
        if (s_commands.TryGetValue(words[0], out command))
        {
            command.m_callback(line);
        }
        else
        {
            WriteLine("Unrecognised command or variable name: " + words[0]);
        }
    }

    public static void WriteLine(string line)
    {
        s_outputHistory.Add(line);
        Debug.Log(line);
    }

    public static void Print(string message)
    {
        WriteLine(message);
    }

    public static void Clear()
    {
        s_outputHistory.Clear();
    }
}
