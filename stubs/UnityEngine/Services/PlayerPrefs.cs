// Stand-in for UnityEngine.PlayerPrefs: the preferences are kept in a JSON file (PlayerPrefs.json) under
// Application.persistentDataPath; read on first use, written by Save() and when the application quits.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private const string k_FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> s_values;
        private static bool s_dirty;

        private static string FilePath
        {
            // This stub keeps the preferences in a JSON file under Application.persistentDataPath,
            // unlike Unity, which uses a platform store such as the registry on Windows or a plist
            // on macOS.
            get { return Path.Combine(Application.persistentDataPath, k_FileName); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = ReadFile();
                    s_dirty = false;
                }
                return s_values;
            }
        }

        public static void Save()
        {
            var root = new JObject();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                var entry = new JObject();
                if (pair.Value is int)
                {
                    entry["type"] = "int";
                    entry["value"] = (int)pair.Value;
                }
                else if (pair.Value is float)
                {
                    entry["type"] = "float";
                    entry["value"] = (float)pair.Value;
                }
                else
                {
                    entry["type"] = "string";
                    entry["value"] = (string)pair.Value;
                }
                root[pair.Key] = entry;
            }
            string path = FilePath;
            string temp = path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            File.Copy(temp, path, true);
            File.Delete(temp);
            s_dirty = false;
        }

        /// <summary>Writes the file if something changed since it was read or saved (Application.Quit).</summary>
        internal static void SaveIfChanged()
        {
            if (s_values != null && s_dirty)
            {
                Save();
            }
        }

        /// <summary>Forgets what is in memory; the next call reads the file again (a new persistentDataPath).</summary>
        internal static void Reload()
        {
            s_values = null;
            s_dirty = false;
        }

        private static Dictionary<string, object> ReadFile()
        {
            var values = new Dictionary<string, object>(StringComparer.Ordinal);
            string path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            JObject root;
            try
            {
                root = JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonException e)
            {
                Debug.LogWarning("PlayerPrefs: " + path + " could not be read (" + e.Message + "); starting empty.");
                return values;
            }
            foreach (KeyValuePair<string, JToken> pair in root)
            {
                JObject entry = pair.Value as JObject;
                if (entry == null || entry["value"] == null)
                {
                    continue;
                }
                string type = (string)entry["type"];
                switch (type)
                {
                    case "int":
                        values[pair.Key] = (int)entry["value"];
                        break;
                    case "float":
                        values[pair.Key] = (float)entry["value"];
                        break;
                    default:
                        values[pair.Key] = (string)entry["value"];
                        break;
                }
            }
            return values;
        }
    }
}
