// Stand-in for the Unity engine's scene loading: a scene is a builder in Engine.Scenes, run at once; every load adds to the scenes loaded.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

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
        internal static readonly List<string> loaded = new List<string>();

        // The root objects that the builder makes belong to the scene.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var outer = loading;
            loading = sceneName;
            loaded.Add(sceneName);
            try
            {
                Engine.Scenes[sceneName]();
            }
            finally
            {
                loading = outer;
            }
        }

        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene(name) : default(Scene);
    }
}
