// Stand-in for the Unity UI library's layout components: their settings are kept; only the vertical group arranges
// its children (stacked from its top), the others leave them where they are.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        // The layout pass after the frame's updates: the active children that don't ignore layout, each at
        // its height, from the top down, centred across.
        void LateUpdate()
        {
            var rect = ((RectTransform)transform).rect;
            float top = rect.yMax;
            foreach (Transform t in transform)
            {
                var element = t.GetComponent<LayoutElement>();
                if (!t.gameObject.activeSelf || !(t is RectTransform child) || (element != null && element.ignoreLayout)) continue;
                var size = child.rect.size;
                child.localPosition = new Vector3(rect.center.x + (child.pivot.x - 0.5f) * size.x, top - (1f - child.pivot.y) * size.y, child.localPosition.z);
                top -= size.y + spacing;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; }
    }
}
