// Stand-in for Unity's animation rigging package: the damped transform constraint and its weight, which nothing solves headless.
namespace UnityEngine.Animations.Rigging
{
    public class DampedTransform : MonoBehaviour
    {
        [SerializeField, Range(0f, 1f)] float m_Weight = 1f;

        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }
}
