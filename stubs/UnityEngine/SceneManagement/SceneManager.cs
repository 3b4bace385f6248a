// Stand-in for Unity's UnityEngine.SceneManagement over the player's scene table (StandIn.Scenes) (Unity is not on this machine).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public int BuildIndex;
        public bool Loaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal static readonly Scene DontDestroyOnLoadScene = new Scene(-1);

        private SceneData Data { get { return SceneManager.Find(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public string name { get { SceneData d = Data; return d != null ? d.Name : null; } }
        public int buildIndex { get { SceneData d = Data; return d != null ? d.BuildIndex : -1; } }
        public bool isLoaded { get { SceneData d = Data; return d != null && d.Loaded; } }
        public bool IsValid() { return Data != null; }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Player.s_Objects)
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && go.m_Scene.m_Handle == m_Handle)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public bool Equals(Scene o) { return m_Handle == o.m_Handle; }
        public override bool Equals(object o) { return o is Scene && Equals((Scene)o); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly SceneData s_DontDestroy = new SceneData { Handle = -1, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
        private static readonly List<KeyValuePair<AsyncOperation, Action>> s_Pending = new List<KeyValuePair<AsyncOperation, Action>>();
        private static int s_NextHandle = 1;
        private static SceneData s_Active;
        private static SceneData s_Loading;


        internal static SceneData Find(int handle)
        {
            if (handle == -1)
            {
                return s_DontDestroy;
            }
            foreach (SceneData d in s_Scenes)
            {
                if (d.Handle == handle)
                {
                    return d;
                }
            }
            return null;
        }

        // The player starts in "GlobalScene", where the start's own objects live.
        private static SceneData Active
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = new SceneData { Handle = s_NextHandle++, Name = "GlobalScene", BuildIndex = BuildIndexOf("GlobalScene"), Loaded = true };
                    s_Scenes.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static Scene SceneForNewObjects { get { return new Scene((s_Loading ?? Active).Handle); } }

        private static int BuildIndexOf(string name)
        {
            int i = 0;
            foreach (string key in StandIn.Scenes.Keys)
            {
                if (key == name)
                {
                    return i;
                }
                i++;
            }
            return name == "GlobalScene" ? 0 : -1;
        }


        public static Scene GetActiveScene() { return new Scene(Active.Handle); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = Find(scene.m_Handle);
            if (d == null || !d.Loaded || d == s_DontDestroy)
            {
                return false;
            }
            s_Active = d;
            return true;
        }


        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_Scenes)
            {
                if (d.Loaded && d.Name == name)
                {
                    return new Scene(d.Handle);
                }
            }
            return new Scene(0);
        }

        private static bool Known(string name)
        {
            if (StandIn.Scenes.ContainsKey(name))
            {
                return true;
            }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        // LoadScene takes effect at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Known(sceneName))
            {
                s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(null, () => Load(sceneName, mode)));
            }
        }


        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName))
            {
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode)));
            return op;
        }


        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) { return Unload(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // This stub also accepts the last loaded scene, after which the active scene is
            // rebuilt as GlobalScene on next use. Unity refuses to unload the last loaded scene.
            if (!scene.isLoaded || scene.m_Handle == -1)
            {
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene)));
            return op;
        }

        // Runs the builder from the scene table; objects it creates belong to the new scene.
        private static void Load(string name, LoadSceneMode mode)
        {
            Action builder;
            if (!StandIn.Scenes.TryGetValue(name, out builder))
            {
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_Scenes.ToArray())
                {
                    Unload(new Scene(d.Handle));
                }
            }
            var data = new SceneData { Handle = s_NextHandle++, Name = name, BuildIndex = BuildIndexOf(name), Loaded = true };
            s_Scenes.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.Loaded)
            {
                s_Active = data;
            }
            SceneData outer = s_Loading;
            s_Loading = data;
            try
            {
                if (builder != null)
                {
                    builder();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Loading = outer;
            }
        }

        // Destroys the scene's root objects (DontDestroyOnLoad ones stay).
        private static bool Unload(Scene scene)
        {
            SceneData d = Find(scene.m_Handle);
            if (d == null || !d.Loaded || d == s_DontDestroy)
            {
                return false;
            }
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                Player.DestroyTree(go, true);
            }
            d.Loaded = false;
            s_Scenes.Remove(d);
            if (s_Active == d)
            {
                s_Active = s_Scenes.Count > 0 ? s_Scenes[s_Scenes.Count - 1] : null;
            }
            return true;
        }

        // Pending loads and unloads, at the start of a frame; an async load waits for allowSceneActivation.
        internal static void RunPending()
        {
            if (s_Pending.Count == 0)
            {
                return;
            }
            KeyValuePair<AsyncOperation, Action>[] batch = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (KeyValuePair<AsyncOperation, Action> p in batch)
            {
                if (p.Key != null && !p.Key.allowSceneActivation)
                {
                    p.Key.m_Progress = 0.9f;
                    s_Pending.Add(p);
                    continue;
                }
                // A load or unload finishes within this one call, so progress jumps straight to
                // done. In Unity an async operation advances over several frames.
                p.Value();
                if (p.Key != null)
                {
                    p.Key.Complete();
                }
            }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Loading = null;
        }
    }
}
