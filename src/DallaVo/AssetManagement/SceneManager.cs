using UnityEngine;
using UnityEngine.SceneManagement;

namespace DallaVo.AssetManagement
{
    /// <summary>
    /// Loads scenes by name and hands them out as <see cref="IScene"/>.
    /// </summary>
    public static class SceneManager
    {
        #region public
        /// <summary>
        /// A loaded scene.
        /// </summary>
        public interface IScene
        {
            /// <summary>The scene's name.</summary>
            string Name { get; }

            /// <summary>The objects at the scene's root.</summary>
            GameObject[] RootObjects { get; }
        }

        /// <summary>
        /// Loads the scene beside those already loaded and returns it.
        /// </summary>
        public static IScene Load(string sceneName)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);

            return new LoadedScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName));
        }
        #endregion
        #region private
        private class LoadedScene : IScene
        {
            private readonly Scene scene;

            public LoadedScene(Scene scene)
            {
                this.scene = scene;
            }

            public string Name => this.scene.name;

            public GameObject[] RootObjects => this.scene.GetRootGameObjects();
        }
        #endregion
    }
}
