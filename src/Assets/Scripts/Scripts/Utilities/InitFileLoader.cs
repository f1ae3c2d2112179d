/*
 * Reads command-line flags in Awake, then loads an init file and runs it as a tiny script of
 * "Object.Member=value" lines that set fields or properties through reflection. Objects are found
 * by name among DebugObjects, or "CurrentUser" for UserInfo.Current. When the file loads, its text
 * replaces Code and runs, then the current user's InitScript runs with the same rules. Inspector
 * buttons can rerun Code, reload the file, or list the settable primitive members.
 */
using Sirenix.OdinInspector;
using System;
using System.Diagnostics;
using System.Linq;
using RALRENOR.Entities;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RALRENOR.Util
{
    public class InitFileLoader : MonoBehaviour
    {
        /// <summary>
        /// Script text with one assignment per line; lines starting with "//" and blank lines are
        /// skipped.
        /// </summary>
        [TextArea(3, 50)]
        public string Code = "Debug.Log(\"Hello, World!\");";

        [InlineButton("_loadAndRun")]
        public string InitFile = "init.txt";

        public UnityEngine.Object[] DebugObjects;

        #region PRIVATE_MEMBERS
        FileReloader m_fileReloader = null;

        private void Awake()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                UnityEngine.Debug.Log("#EXE# InitFileLoader SOME arguments found (" + args.Length + "): ");
                for (int i = 0; i < args.Length; i++)
                {

                    // Flags are upper-cased so they match in any case; the value in args[i + 1]
                    // keeps its case.
                    string argument = args[i].ToUpper();
                    Debug.Log(i + ") " + argument);

                    // Arguments exposed: Init filename
                    if (argument == "-INIT" && i + 1 < args.Length)
                    {
                        string initFile = args[i + 1];
                        UnityEngine.Debug.Log(" initFileName = " + initFile);
                        InitFile = initFile;
                    }

                    // Arguments exposed: Profile filename
                    if (argument == "-PROFILE" && i + 1 < args.Length)
                    {
                        string profileFile = args[i + 1];
                        UnityEngine.Debug.Log(" profileFileName = " + profileFile);

                        PlayerProfile.ProfileFileName = profileFile;
                    }

                    // Arguments exposed: End of match data for QA in Json format
                    if (argument == "-EOM" && i + 1 < args.Length)
                    {
                        string str_endOfMatchData = args[i + 1];
                        UnityEngine.Debug.Log("BinaryString = " + str_endOfMatchData);

                        _QAMatchInterpreter(str_endOfMatchData);

                        UnityEngine.Debug.Log("Quitting Game as due to argument -EOM");
                        // Quit is only a request, so Awake goes on and still checks the init file
                        // below.
                        UnityEngine.Application.Quit();
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("#EXE# InitFileLoader NO arguments found");
            }

            // Built after the arguments are parsed so that -init can change which file is read.
            m_fileReloader = new FileReloader(InitFile);
            _checkLoad();
        }

        void _loadAndRun()
        {
            // A fresh reloader resets the remembered write time, so the file runs again even if it
            // has not changed.
            m_fileReloader = new FileReloader(InitFile);
            _checkLoad();
        }

        void _QAMatchInterpreter(string binaryString)
        {
            var data = MatchPlayerData.Unpack(binaryString);
            string json = JsonUtility.ToJson(data);
            UnityEngine.Debug.Log("JSON = " + json);

            // Write to file...
            System.IO.File.WriteAllText("end_of_match.json", json);
        }

        #endregion

        #region PUBLIC_METHODS
        [Button]
        public void Run()
        {
            ExecuteScript(Code);
        }

        public void ExecuteScript(string code)
        {
            if (code == null) return;
            var lines = code.Split('\n');
            foreach (var origLine in lines)
            {
                string line = origLine;
                try
                {
                    // Removes all whitespace, including inside values, so "Foo.Name = a b" assigns
                    // "ab".
                    line = System.Text.RegularExpressions.Regex.Replace(line, @"\s+", "");

                    bool isComment = line.StartsWith("//");
                    bool isEmpty = line.IsNullOrWhitespace();

                    if (isComment || isEmpty) continue;
                    Debug.Log(string.Format("parsing line: <{0}>", line));

                    // For "Player.Speed=2.5", objName is Player, member is Speed and val is "2.5";
                    // any extra '=' or '.' parts are ignored, and a line without '=' throws and is
                    // reported below.
                    var subs = line.Split('=');
                    var fieldAndProp = subs[0].Split('.');
                    var objName = fieldAndProp[0];
                    var member = fieldAndProp[1];
                    var val = subs[1];

                    var obj = _getObject(objName);
                    var memInfo = obj.GetType().GetMemberInfo(member);

                    var typeCode = System.Type.GetTypeCode(memInfo.Type);
                    // The string is converted using the member's TypeCode, so "2.5" becomes a
                    // float for a float member.
                    var valObj = Convert.ChangeType(val, typeCode);

                    Debug.Log(string.Format("setting {0}.{1} to {2}", objName, member, val));

                    memInfo.SetValue(obj, valObj);
                }
                catch (Exception e)
                {
                    // Only the whitespace-stripped line is reported; the next lines still run.
                    RALRENORLog.Error("error parsing line: " + line);
                }
            }
        }

        UnityEngine.Object _getObject(string objName)
        {
            // "CurrentUser" is reserved and never looked up in DebugObjects.
            if (objName == "CurrentUser")
            {
                return UserInfo.Current;
            }

            // First throws when no entry has that name; in ExecuteScript this becomes a reported
            // line error.
            var obj = DebugObjects.First(o => o.name == objName);
            var go = obj as GameObject;
            if (obj is GameObject)
            {
                // For a GameObject entry, the component is looked up by a type name equal to the
                // object's name, so the GameObject must be named after its component.
                obj = (UnityEngine.Object)go.GetComponent(objName);
            }

            return obj;
        }


        [Button]
        public void PrintFields()
        {
            string s = "";
            for (int i = 0; i < DebugObjects.Length; i++)
            {
                var obj = DebugObjects[i];
                var go = obj as GameObject;
                if (obj is GameObject)
                {
                    obj = (UnityEngine.Object)go.GetComponent(obj.name);
                }

                var propInfos = obj.GetType().GetProperties();
                foreach (var prop in propInfos)
                {
                    // Only public primitive properties with a setter and public non-const
                    // primitive fields are listed, matching what ExecuteScript can convert and
                    // set.
                    if (prop.PropertyType.IsPrimitive && prop.CanWrite)
                    {
                        s += obj.name + "." + prop.Name + "(" + prop.PropertyType.Name + ")\n";
                    }
                }

                var fieldInfos = obj.GetType().GetFields();
                foreach (var field in fieldInfos)
                {
                    if (field.FieldType.IsPrimitive && !field.IsLiteral)
                    {
                        s += obj.name + "." + field.Name + "(" + field.FieldType.Name + ")\n";
                    }
                }

                s += "\n//----------------------\n";
            }

            Debug.Log(s);
        }
        #endregion

        void _checkLoad()
        {
            m_fileReloader.Check(code =>
            {
                Debug.Log ("#INIT# Init file found, running.");
                Code = code;
                Run();
				// Runs after the file's script, so the user's InitScript can override values the
				// file set.
				ExecuteScript(UserInfo.Current.InitScript);
            });
        }
    }
}
