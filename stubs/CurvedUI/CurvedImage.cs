// Stand-in for the curved UI package's image: a component the scripts only switch on and off.
namespace CurvedUIUtility
{
    public class CurvedImage : UnityEngine.MonoBehaviour { }
}
