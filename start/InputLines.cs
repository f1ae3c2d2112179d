// The start's input: one line is one desktop input event, then the frame runs.
//   wait N          run N frames
//   key K           press and release key K (a KeyCode name or a key name: Escape, space, a, f1…)
//   hold K          hold key K down until "release K"
//   release K       let key K go
//   mouse X Y       move the mouse to screen position X, Y
//   type TEXT       type TEXT (into the focused input field)
//   click           click the left mouse button where the mouse is
//   click NAME      click the active button whose GameObject is named NAME
//   click NAME N    click the N-th (from 1) active button named NAME in hierarchy order (a list's rows as shown)
//   quit            quit the game (Application.Quit, as the window's close button)
//   console LINE    type LINE into the developer console (SmartConsole) and press Enter
//   # ...           a comment
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public static class InputLines
{
    public static void Run(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#"))
            return;
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait":
                Engine.RunFrames(arg.Length > 0 ? int.Parse(arg) : 1);
                return;
            case "key":
                Input.SimulateKeyDown(Input.KeyFromName(arg));
                Engine.Step();
                Input.SimulateKeyUp(Input.KeyFromName(arg));
                break;
            case "hold":
                Input.SimulateKeyDown(Input.KeyFromName(arg));
                break;
            case "release":
                Input.SimulateKeyUp(Input.KeyFromName(arg));
                break;
            case "type":
                Input.SimulateTyping(arg);
                break;
            case "mouse":
                var xy = arg.Split(' ');
                Input.SimulateMousePosition(new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0f));
                break;
            case "click":
                if (arg.Length > 0)
                {
                    int n = 0;
                    var nameAndN = arg.Split(' ');
                    if (nameAndN.Length == 2 && int.TryParse(nameAndN[1], out n))
                        arg = nameAndN[0];
                    if (!EventSystem.SimulateClick(arg, n))
                        Debug.LogWarning("No active button named " + arg + (n > 0 ? " (" + n + ")" : ""));
                    break;
                }
                Input.SimulateMouseButtonDown(0);
                Engine.Step();
                Input.SimulateMouseButtonUp(0);
                break;
            case "quit":
                Application.Quit();
                break;
            case "console":
                SmartConsole.ExecuteLine(arg);
                break;
            default:
                Debug.LogWarning("Unknown input line: " + line);
                break;
        }
        Engine.Step();
    }
}
