// Stand-in for the Unity engine's scene management, events, UI button and TextMeshPro text.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly Scene dontDestroyOnLoad = new Scene { name = "DontDestroyOnLoad" };
        internal static Scene active = new Scene { name = "" };

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);

        // Single destroys every scene object not kept by DontDestroyOnLoad.
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            // The load happens at once and sceneLoaded fires before this returns, unlike Unity,
            // where a scene loaded this way completes on the next frame.
            var scene = new Scene { name = name };
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in Engine.Roots.Where(g => g.scene != dontDestroyOnLoad)) Engine.DestroyNow(g);
                active = scene;
            }
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.UI
{
    public class Button : Behaviour { }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour { }
}
