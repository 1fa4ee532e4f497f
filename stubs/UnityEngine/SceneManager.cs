// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: a scene is the builder function the
// host registered under its name (Host.RegisterScene); loading happens at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of this frame: destroys every object not kept by DontDestroyOnLoad and builds the named scene.</summary>
        public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName);
    }
}
