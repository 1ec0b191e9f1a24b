// Engine stand-in: scene loading through the builders that the host registers.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Host.activeScene, buildIndex = Host.activeSceneIndex };
        }

        // The scene is loaded at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            Host.pendingScene = sceneName;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(Host.SceneName(sceneBuildIndex));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            Host.pendingOperation = new AsyncOperation();
            return Host.pendingOperation;
        }
    }
}
