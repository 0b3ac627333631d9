// A stand-in for Unity: there is no engine here to load a scene into.

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
        }
    }
}
