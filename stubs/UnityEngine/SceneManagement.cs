// Stand-in for the Unity engine's scene loading: a scene is a builder in Engine.Scenes, run at once (added to the scenes loaded); the root objects it makes are that scene's.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public GameObject[] GetRootGameObjects()
        {
            var scene = name;
            return Engine.objects.FindAll(g => !g.destroyed && (object)g.transform.parent == null && !g.asset && g.sceneName == scene).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static string loading;

        // The root objects that the builder makes belong to the scene.
        public static void LoadScene(string sceneName)
        {
            var outer = loading;
            loading = sceneName;
            try
            {
                Engine.Scenes[sceneName]();
            }
            finally
            {
                loading = outer;
            }
        }

        public static Scene GetSceneByName(string name) => new Scene(name);
    }
}
