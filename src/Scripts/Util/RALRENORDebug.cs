/*
 * Debug helpers: console commands for matchmaking rating, lobby names, the leaderboard, the
 * desktop camera and object inspection, plus tagged, timestamped logging. Init registers each
 * command with SmartConsole. Each handler receives the whole typed line, so number arguments are
 * pulled out by ParseNumber. Several methods carry Conditional attributes, so calls to them are
 * dropped from builds without DEBUG, RALRENOR_ENABLE_LOGGING or RALRENOR_TRACE defined. Log output
 * is checked by RALRENORLog.ShouldSuppress before it reaches Debug.Log.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Serialization;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Util;
using UnityEngine;
using JetBrains.Annotations;
using RALRENOR.Net;
using static UnityEngine.Rendering.PostProcessing.SubpixelMorphologicalAntialiasing;

namespace RALRENOR
{
    public static class RALRENORDebug
    {
        public static bool SkipRound;
        public static bool AIDebug;
        public static bool FreeEntities;

        /// <summary>
        /// Calls are compiled out when DEBUG is undefined, so those builds register no commands.
        /// Commands given a usage string show the expected argument form.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Init()
        {
            SmartConsole.RegisterCommand("mm.up", "Increase the player's MP rating by one", IncreaseMPRating);
            SmartConsole.RegisterCommand("mm.down", "Decrease the player's MP rating by one", DecreaseMPRating);
            SmartConsole.RegisterCommand("lobby.print", "Print the lobby names", PrintLobby);
            SmartConsole.RegisterCommand("leaderboard.create", "Create the match's debug leaderboard", CreateLeaderboard);
            SmartConsole.RegisterCommand("camera.rotspeed", "camera.rotspeed 90", "Set the desktop camera's rotation speed", SetRotationSpeed);
            SmartConsole.RegisterCommand("camera.speed", "camera.speed 10", "Set the desktop camera's speed", SetCameraSpeed);
            SmartConsole.RegisterCommand("boundingbox.disable", "Let the desktop camera leave its bounding box", DisableBoundingBox);
            SmartConsole.RegisterCommand("boundingbox.enable", "Keep the desktop camera in its bounding box", EnableBoundingBox);
            SmartConsole.RegisterCommand("objects.print", "objects.print NAME", "Print the object named NAME", PrintObjects);
        }

        public static void IncreaseMPRating(string param)
        {
            string logMessage = "#MM# Increase MPRating: ";
            PlayerProfile profile = PlayerProfile.CurrentPlayer;
            // Changes the rating by exactly one and saves the profile right away so the change
            // persists; the param text is ignored.
            int newMPRating = profile.MPRating + 1;
            profile.MPRating = newMPRating;
            Debug.Log(logMessage + newMPRating);
            PlayerProfile.CurrentPlayer.save();
        }

        public static void DecreaseMPRating(string param)
        {
            string logMessage = "#MM# Decrease MPRating: ";
            PlayerProfile profile = PlayerProfile.CurrentPlayer;
            int newMPRating = profile.MPRating - 1;
            profile.MPRating = newMPRating;
            Debug.Log(logMessage + newMPRating);
            PlayerProfile.CurrentPlayer.save();
        }

        public static void PrintLobby(string param)
        {
            SmartConsole.WriteLine($"Lobby Name: {BootstrapMainUI.DefaultLobbyName}, Practic Lobby NAme: " + $"{BootstrapMainUI.DEFAULT_PRACTICE_LOBBY_NAME}");
        }

        public static void CreateLeaderboard(string param)
        {
            // Does nothing when no GameManager exists, using Unity's object bool check.
            if (GameManager.Instance)
            {
                GameManager.Instance.CreateDebugLeaderboard();
            }
        }

        public static void SetRotationSpeed(string param)
        {
            // Parsed before the player check; a missing or bad argument gives 0, which is then
            // applied as the speed.
            float value = ParseNumber(param);
            if (Player.LocalPlayer == null)
            {
                SmartConsole.WriteLine("No local player created");
                return;
            }

            Player.LocalPlayer.ControllerNonVRSettings.CameraRotSpeed = value;
        }

        public static void SetCameraSpeed(string param)
        {
            float value = ParseNumber(param);
            if (Player.LocalPlayer == null)
            {
                SmartConsole.WriteLine("No local player created");
                return;
            }

            Player.LocalPlayer.ControllerNonVRSettings.CameraSpeed = value;
        }

        public static float ParseNumber(string wholeCommand)
        {
            // Splits on single spaces and parses the second piece, so "camera.speed 10" gives 10.
            // No argument returns 0; an unparseable one returns 0 after a console message. Pieces
            // after the second are ignored. A doubled space makes the second piece empty, which
            // fails to parse. Parsing follows the current culture.
            string[] pieces = wholeCommand.Split(' ');
            if (pieces.Length > 1)
            {
                try
                {
                    float value = float.Parse(pieces[1]);
                    return value;
                }
                catch
                {
                    SmartConsole.WriteLine("Failed to parse number from " + wholeCommand);
                }
            }

            return 0;
        }

        public static void DisableBoundingBox(string param)
        {
            if (Player.LocalPlayer == null)
            {
                SmartConsole.WriteLine("No local player created");
                return;
            }

            Player.LocalPlayer.ControllerNonVRSettings.BoundingBox = false;
        }

        public static void EnableBoundingBox(string param)
        {
            if (Player.LocalPlayer == null)
            {
                SmartConsole.WriteLine("No local player created");
                return;
            }

            Player.LocalPlayer.ControllerNonVRSettings.BoundingBox = true;
        }

        static void PrintObjects(string parameters)
        {
            // The object name is the second space-separated piece of the command line.
            string[] pieces = parameters.Split(' ');
            string objectName = pieces[1];

            GameObject obj = GameObject.Find(objectName);

            if (obj)
            {
                // Each line of the debug string goes to the console separately, and the whole
                // string goes once to the Unity log.
                foreach (string s in obj.ToDebugString().Split('\n'))
                {
                    SmartConsole.Print(s);
                }
                Debug.Log(obj.ToDebugString());
            }
            else
            {
                SmartConsole.Print("couldn't find:" + objectName);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Cleanup()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void ListEntities()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Update()
        {
        }

        internal static bool KeyChordDown(KeyCode keyCode, KeyCode[] modifiers)
        {
            return false;
        }

        public static bool KeyChordDown(params KeyCode[] chord)
        {
            return false;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void PrintChordDown(KeyCode[] chord)
        {
        }

        private static string _getChordString(KeyCode[] chord)
        {
            return "";
        }

        [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
        public static void HeaderLog(string header, object log)
        {
        }

        /// <summary>
        /// Compiled only with RALRENOR_ENABLE_LOGGING; HeaderLogRelease below does the same work in
        /// every build.
        /// </summary>
        [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
        [StringFormatMethod("format")]
        public static void HeaderLog(string header, string format, params object[] args)
        {
            string logString = HeaderLogString(header, format, args);
            // Suppression is checked against the fully formatted string, timestamp included.
            if (RALRENORLog.ShouldSuppress(logString))
                return;
            Debug.Log(logString);
        }

        [StringFormatMethod("format")]
        public static void HeaderLogRelease(string header, string format, params object[] args)
        {
            var logString = HeaderLogString(header, format, args);
            if (RALRENORLog.ShouldSuppress(logString))
                return;
            
            Debug.Log(logString);
        }

        public static string HeaderLogString(string header, string format, object[] args)
        {
            // The header and time suffix are joined to format before string.Format runs, so braces
            // in the header are read as format items too. Example: header "Net", format "id {0}",
            // args 7, at 12.5 s gives "#Net# id 7 [12.5]".
            return string.Format(_headerString(header) + format + _timeString, args);      
        }
        

        static string _headerString(string header) { return "#" + header + "#" + " "; }

        private static string _timeString
        {
            get    
            {
                // Real seconds since startup, unaffected by time scale.
                return " [" + Time.realtimeSinceStartup + "]";
            }    
        }

        [System.Diagnostics.Conditional("RALRENOR_TRACE")]
        [StringFormatMethod("format")]
        public static void Trace(string format, params object[] args)
        {
            // The suppression check sees only the tag, not the message text.
            if (RALRENORLog.ShouldSuppress("#Trace#"))
                return;
            Debug.Log("#Trace#" + " " + string.Format(format, args) + _timeString);
        }

        private static List<KeyCode> _allKeysDown
        {
            get
            {
                var keys = new List<KeyCode>();
                // Polls every KeyCode value each time it is read and builds a new list.
                foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
                {
                    if (Input.GetKey(key))
                    {
                        keys.Add(key);
                    }
                }

                return keys;
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Watch(object o, string member)
        {
        }
    }
}
