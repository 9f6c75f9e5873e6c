// Stand-in for the template project's free camera script: a camera object the scripts spawn as a prefab; nothing moves it headless.
namespace UnityTemplateProjects
{
    public class SimpleCameraController : UnityEngine.MonoBehaviour { }
}
