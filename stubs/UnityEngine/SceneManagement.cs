/*
 * Stand-in for the Unity engine's scene loading. Scenes are not built here: LoadScene records the
 * request, and at the end of the frame the old scene's objects (all but those kept on load) go,
 * the active scene changes and sceneLoaded is raised so whoever plays the host creates the
 * new scene's objects.
 */
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;
        static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (string.IsNullOrEmpty(sceneName)) throw new ArgumentException("Scene name is empty");
            pending = sceneName;
        }

        internal static void ProcessPendingLoad()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (GameObject root in EngineHost.RootObjects().Where(o => !o.keepOnLoad).ToArray()) EngineHost.DestroyNow(root);
            active = new Scene { name = sceneName, buildIndex = active.buildIndex + 1 };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        /// <summary>The host names the scene it starts in.</summary>
        public static void SetStartScene(string sceneName) { active = new Scene { name = sceneName }; }

        internal static void Reset() { active = default(Scene); pending = null; sceneLoaded = null; }
    }
}
