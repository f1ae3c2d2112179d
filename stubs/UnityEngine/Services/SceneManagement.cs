// Stand-in for UnityEngine.SceneManagement: there are no scene files here, so loading a scene makes an empty
// scene of that name, marks it loaded and raises sceneLoaded at the end of the frame (Unity loads at the next
// frame too); unloading removes it and raises sceneUnloaded. The program starts with one loaded, active scene.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        private SceneManager.SceneRecord Record
        {
            get { return SceneManager.FindRecord(m_Handle); }
        }

        // An unloaded scene is no longer valid, but still tells its name and path (sceneUnloaded handlers read them).
        private SceneManager.SceneRecord AnyRecord
        {
            get { return SceneManager.FindRecord(m_Handle) ?? SceneManager.FindUnloadedRecord(m_Handle); }
        }

        public string name
        {
            get
            {
                SceneManager.SceneRecord record = AnyRecord;
                return record != null ? record.Name : null;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneManager.SceneRecord record = Record;
                return record != null && record.IsLoaded;
            }
        }

        public bool IsValid()
        {
            return Record != null;
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public int Handle;
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool IsLoaded;
        }

        /// <summary>The name of the scene the program starts in.</summary>
        public const string InitialSceneName = "Main";

        private static readonly List<SceneRecord> s_scenes = new List<SceneRecord>();
        private static readonly Dictionary<int, SceneRecord> s_unloaded = new Dictionary<int, SceneRecord>();
        private static int s_nextHandle = 1;
        private static int s_activeHandle;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            // The program always starts in one scene named Main with build index 0, whatever
            // scenes a project has. Unity starts in the first scene of the build settings.
            SceneRecord first = AddRecord(InitialSceneName, 0);
            first.IsLoaded = true;
            s_activeHandle = first.Handle;
        }

        public static int sceneCount
        {
            get { return s_scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_activeHandle);
        }

        /// <summary>Makes a loaded scene the active one; Unity refuses invalid or unloaded scenes.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            SceneRecord record = FindRecord(scene.handle);
            if (record == null)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
            }
            if (!record.IsLoaded)
            {
                return false;
            }
            if (record.Handle == s_activeHandle)
            {
                return true;
            }
            Scene previous = GetActiveScene();
            s_activeHandle = record.Handle;
            var handler = activeSceneChanged;
            if (handler != null)
            {
                handler(previous, scene);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_scenes.Count)
            {
                throw new ArgumentException("The scene index is out of range: " + index);
            }
            return new Scene(s_scenes[index].Handle);
        }

        /// <summary>A loaded (or loading) scene by its name or its path; an invalid Scene if there is none.</summary>
        public static Scene GetSceneByName(string name)
        {
            SceneRecord record = FindByNameOrPath(name);
            return new Scene(record != null ? record.Handle : 0);
        }

        /// <summary>
        /// Any non-empty name gives a new scene here, recorded with build index -1. Unity instead
        /// logs an error and loads nothing when the scene is not in the build settings, and a scene
        /// it does load keeps its own build index.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            BeginLoad(sceneName, -1, mode, null);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return BeginUnload(FindByNameOrPath(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return BeginUnload(FindRecord(scene.handle));
        }

        internal static SceneRecord FindRecord(int handle)
        {
            if (handle == 0)
            {
                return null;
            }
            foreach (SceneRecord record in s_scenes)
            {
                if (record.Handle == handle)
                {
                    return record;
                }
            }
            return null;
        }

        internal static SceneRecord FindUnloadedRecord(int handle)
        {
            SceneRecord record;
            return s_unloaded.TryGetValue(handle, out record) ? record : null;
        }

        private static SceneRecord FindByNameOrPath(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath))
            {
                return null;
            }
            foreach (SceneRecord record in s_scenes)
            {
                if (string.Equals(record.Name, nameOrPath, StringComparison.Ordinal)
                    || string.Equals(record.Path, nameOrPath, StringComparison.Ordinal)
                    || string.Equals(record.Path, ScenePath(nameOrPath), StringComparison.Ordinal))
                {
                    return record;
                }
            }
            return null;
        }

        private static SceneRecord AddRecord(string nameOrPath, int buildIndex)
        {
            var record = new SceneRecord
            {
                Handle = s_nextHandle++,
                Name = Path.GetFileNameWithoutExtension(nameOrPath.Replace('\\', '/')),
                Path = ScenePath(nameOrPath),
                BuildIndex = buildIndex,
            };
            s_scenes.Add(record);
            return record;
        }

        /// <summary>Unity's form of a scene path: "Assets/…/Name.unity".</summary>
        private static string ScenePath(string nameOrPath)
        {
            string path = nameOrPath.Replace('\\', '/');
            if (!path.StartsWith("Assets/", StringComparison.Ordinal))
            {
                path = "Assets/" + path;
            }
            if (!path.EndsWith(".unity", StringComparison.Ordinal))
            {
                path += ".unity";
            }
            return path;
        }

        private static void BeginLoad(string sceneName, int buildIndex, LoadSceneMode mode, AsyncOperation operation)
        {
            if (sceneName == null)
            {
                if (buildIndex < 0)
                {
                    throw new ArgumentException("Scene index out of range: " + buildIndex);
                }
                sceneName = "Scene" + buildIndex;
            }
            else if (sceneName.Length == 0)
            {
                throw new ArgumentException("Scene name is empty");
            }

            // The scene exists (invalid to use until loaded) from now on, as in Unity.
            SceneRecord record = AddRecord(sceneName, buildIndex);
            if (operation != null)
            {
                operation.progress = 0f;
                ServicesFrame.AtEndOfFrame(() => FinishLoadWhenAllowed(record, mode, operation));
            }
            else
            {
                ServicesFrame.AtEndOfFrame(() => FinishLoad(record, mode, null));
            }
        }

        // With allowSceneActivation false, Unity holds the load at progress 0.9 until it is set true.
        private static void FinishLoadWhenAllowed(SceneRecord record, LoadSceneMode mode, AsyncOperation operation)
        {
            if (!operation.allowSceneActivation)
            {
                operation.progress = 0.9f;
                ServicesFrame.AtEndOfFrame(() => FinishLoadWhenAllowed(record, mode, operation));
                return;
            }
            FinishLoad(record, mode, operation);
        }

        private static void FinishLoad(SceneRecord record, LoadSceneMode mode, AsyncOperation operation)
        {
            if (!s_scenes.Contains(record))
            {
                return;
            }

            if (mode == LoadSceneMode.Single)
            {
                // The other scenes close. Their objects are not tracked per scene here, so none is destroyed.
                foreach (SceneRecord other in s_scenes.ToArray())
                {
                    if (other != record && other.IsLoaded)
                    {
                        Unload(other);
                    }
                }
            }

            record.IsLoaded = true;
            Scene scene = new Scene(record.Handle);
            if (mode == LoadSceneMode.Single || FindRecord(s_activeHandle) == null)
            {
                Scene previous = GetActiveScene();
                s_activeHandle = record.Handle;
                var changed = activeSceneChanged;
                if (changed != null)
                {
                    changed(previous, scene);
                }
            }

            var loaded = sceneLoaded;
            if (loaded != null)
            {
                loaded(scene, mode);
            }
            if (operation != null)
            {
                operation.Complete();
            }
        }

        private static AsyncOperation BeginUnload(SceneRecord record)
        {
            if (record == null || !record.IsLoaded)
            {
                // Unity: "Scene to unload is invalid"; the call returns null.
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var loadedCount = 0;
            foreach (SceneRecord r in s_scenes)
            {
                if (r.IsLoaded)
                {
                    loadedCount++;
                }
            }
            if (loadedCount <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + record.Path + "(" + record.Name + "), is not supported.");
                return null;
            }

            var operation = new AsyncOperation();
            ServicesFrame.AtEndOfFrame(() =>
            {
                if (s_scenes.Contains(record))
                {
                    Unload(record);
                }
                operation.Complete();
            });
            return operation;
        }

        /// <summary>
        /// Only the record changes here: no GameObject is destroyed. Unity destroys every object of
        /// an unloaded scene.
        /// </summary>
        private static void Unload(SceneRecord record)
        {
            Scene scene = new Scene(record.Handle);
            s_scenes.Remove(record);
            record.IsLoaded = false;
            s_unloaded[record.Handle] = record;
            if (record.Handle == s_activeHandle)
            {
                SceneRecord next = null;
                foreach (SceneRecord r in s_scenes)
                {
                    if (r.IsLoaded)
                    {
                        next = r;
                        break;
                    }
                }
                if (next != null)
                {
                    s_activeHandle = next.Handle;
                    var changed = activeSceneChanged;
                    if (changed != null)
                    {
                        changed(scene, new Scene(next.Handle));
                    }
                }
            }
            var handler = sceneUnloaded;
            if (handler != null)
            {
                handler(scene);
            }
        }
    }
}
