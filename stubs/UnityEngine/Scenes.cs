// Stand-in for UnityEngine.SceneManagement: scenes are built by builders the start registers; LoadScene
// and LoadSceneAsync (single or additive) take effect at the end of the frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; }
        internal int handle;
        internal Scene(string name, int handle) { this.name = name; this.handle = handle; }
        public bool isLoaded { get { var h = handle; return SceneManager.loaded.Any(s => s.handle == h); } }
    }

    public class SceneManager
    {
        /// <summary>How each scene is built: the start registers one builder a scene name.</summary>
        public static readonly Dictionary<string, Action<Scene>> Builders = new Dictionary<string, Action<Scene>>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op, bool unload)> pending = new List<(string, LoadSceneMode, AsyncOperation, bool)>();
        static Scene active;

        public static UnityAction<Scene, Scene> activeSceneChanged;
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static UnityAction<Scene> sceneUnloaded;

        internal static void Reset()
        {
            loaded.Clear(); pending.Clear(); active = default(Scene);
            activeSceneChanged = null; sceneLoaded = null; sceneUnloaded = null;
        }

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() { Engine.MainThreadOnly("GetActiveScene"); return active; }
        public static Scene GetSceneAt(int index) => loaded[index];

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, new AsyncOperation(), false);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, new AsyncOperation(), false);
        /// <summary>
        /// This unloads even the only loaded scene and leaves none loaded. Unity refuses to unload
        /// the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Additive, new AsyncOperation(), true);

        static AsyncOperation Queue(string name, LoadSceneMode mode, AsyncOperation op, bool unload)
        {
            if (!unload && !Builders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            pending.Add((name, mode, op, unload));
            return op;
        }

        /// <summary>Loads the first scene at once, as the player does on launch.</summary>
        public static void LoadFirst(string name) { Queue(name, LoadSceneMode.Single, new AsyncOperation(), false); EndOfFrame(); }

        internal static void EndOfFrame()
        {
            foreach (var p in pending.ToList())
            {
                // A held operation is skipped here while operations queued after it still
                // complete. In Unity, one whose allowSceneActivation is false holds back those
                // queued after it.
                if (!p.op.allowSceneActivation) continue;
                pending.Remove(p);
                if (p.unload) Unload(p.name);
                else Load(p.name, p.mode);
                p.op.Complete();
            }
        }

        static void Unload(string name)
        {
            var s = loaded.FirstOrDefault(x => x.name == name);
            if (s.handle == 0) return;
            Engine.UnloadSceneObjects(s);
            loaded.Remove(s);
            sceneUnloaded?.Invoke(s);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var old = active;
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToList()) Unload(s.name);
            var scene = Engine.NewScene(name);
            loaded.Add(scene);
            var prev = Engine.CurrentScene;
            Engine.CurrentScene = scene;
            Engine.BeginBuild();
            Builders[name](scene);
            Engine.EndBuild(Engine.AllObjects().Where(g => g.scene.handle == scene.handle && g.transform.parent == null));
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                activeSceneChanged?.Invoke(old, scene);
            }
            else Engine.CurrentScene = prev;
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 a) { foreach (var c in calls.ToList()) c(a); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}

namespace UnityEngine
{
    /// <summary>Stand-in for the platform's sign-in: one local player, signed in two seconds after asking, as over a network.</summary>
    public static class Social
    {
        class LocalPlayer : SocialPlatforms.ILocalUser
        {
            public string id => "local-player";
            public string userName => "LocalPlayer";
            public bool authenticated { get; private set; }
            public void Authenticate(Action<bool> callback) => Engine.After(120, () =>
            {
                authenticated = true;
                Debug.Log("Social: local player signed in");
                callback(true);
            });
        }
        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalPlayer();
    }
}
