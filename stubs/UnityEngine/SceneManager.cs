// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are named by the host; loading clears the scene).
using System;
using System.Threading;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active;

        // Raised after a load, so the host can build the scene's content.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // Main thread only, as in Unity: another thread's call throws.
        public static void LoadScene(string sceneName)
        {
            if (Engine.mainThread != null && Thread.CurrentThread != Engine.mainThread)
                throw new InvalidOperationException("LoadScene can only be called from the main thread.");
            Engine.pendingScene = sceneName;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < Engine.SceneNames.Count)
                LoadScene(Engine.SceneNames[sceneBuildIndex]);
            else
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
        }

        // At frame end: everything not kept by DontDestroyOnLoad goes, then the new scene is announced.
        internal static void LoadPending()
        {
            string name = Engine.pendingScene;
            Engine.pendingScene = null;
            foreach (var go in Engine.objects.ToArray())
                if (go.transform.parent == null && !go.keep && !go.isPrefab)
                    Engine.DestroyNow(go);
            active = new Scene { name = name };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
