// Stand-in for Unity's UnityEngine.SceneManagement: scene loading at the start of the next frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        public string name { get; internal set; }
    }
    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        static (string name, LoadSceneMode mode)? next;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => next = (sceneName, mode);
        internal static void DoPendingLoad()
        {
            if (next == null) return;
            var (name, mode) = next.Value; next = null;
            // Additive loads add nothing here, whereas Unity loads that scene's objects beside the
            // open ones.
            if (mode == LoadSceneMode.Additive) return;
            foreach (var g in EngineLoop.objects.ToArray()) if (!g.destroyed && g.transform.parentT == null && !g.keep) EngineLoop.DestroyNow(g);
            active = new Scene { name = name };
        }
        internal static void ResetScenes() { active = new Scene { name = "" }; next = null; }
    }
}
