// The start's input: one line is one desktop input event, then the frame runs.
//   wait N        run N frames
//   quit          Application.Quit()
//   # ...         a comment
using System;
using UnityEngine;

public static class InputLines
{
    public static void Run(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#"))
            return;
        switch (parts[0])
        {
            case "wait":
                Engine.RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1);
                return;
            case "quit":
                Engine.RequestQuit();
                return;
            default:
                Debug.LogWarning("Unknown input line: " + line);
                break;
        }
        Engine.Step();
    }
}
