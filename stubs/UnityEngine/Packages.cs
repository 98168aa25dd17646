// Stand-in for Unity's SceneManagement, URP's Light2D and Cinemachine's virtual camera.
namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        // the scene is built by what the host registered under that name, at the end of the frame
        public static void LoadScene(string sceneName) => Engine.requestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Unlike URP's Light2D, this only stores colour and intensity.
    /// </summary>
    public class Light2D : Behaviour { public Color color = Color.white; public float intensity = 1; }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : UnityEngine.Rendering.Universal.Light2D { }
}

namespace Cinemachine
{
    public struct LensSettings { public float OrthographicSize; }

    public class CinemachineVirtualCamera : UnityEngine.Behaviour
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 4 };
        public UnityEngine.Transform Follow;
    }
}
