// Stand-in for the Unity UI library's controls: values and events only, nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
        };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }
    }

    /// <summary>
    /// Unlike Unity's Button, this one handles no pointer click or submit event, so onClick runs
    /// only when code invokes it.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent clicked = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => clicked;
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        ToggleEvent changed = new ToggleEvent();
        public ToggleEvent onValueChanged => changed;

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    // The value stays within minValue..maxValue (whole when wholeNumbers); a change of value is announced.
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float min, max = 1f, current;
        bool whole;
        SliderEvent changed = new SliderEvent();
        public SliderEvent onValueChanged => changed;

        /// <summary>
        /// Kept but never resized, where Unity's slider moves the fill rect's anchors to match the
        /// value.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    // Moves its content inside the view (the content's parent): a scroll or a normalized position
    // places the content, which is kept from leaving a gap where it could cover the view.
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content { get; set; }

        public float verticalNormalizedPosition
        {
            get
            {
                var (min, max, view) = Span(1);
                float hidden = max - min - view.height;
                return hidden > 0f ? (view.yMin - min) / hidden : view.yMin > min ? 1f : 0f;
            }
            set
            {
                var (min, max, view) = Span(1);
                Shift(1, view.yMin - value * (max - min - view.height) - min);
            }
        }

        public void OnScroll(PointerEventData data)
        {
            if (!isActiveAndEnabled || content == null) return;
            content.anchoredPosition += new Vector2(data.scrollDelta.x, -data.scrollDelta.y);
            for (int axis = 0; axis < 2; axis++)
            {
                var (min, max, view) = Span(axis);
                // The content is pulled back inside at once, as with Unity's Clamped movement
                // type; Unity's default Elastic type lets it overshoot and spring back over later
                // frames, and this stub has no inertia or sensitivity scaling.
                if (min > view.min[axis]) Shift(axis, view.min[axis] - min);
                else if (max < view.max[axis]) Shift(axis, view.max[axis] - max);
            }
        }

        // The content's extent on an axis in the view's space, grown around its pivot to the view's
        // size when it is smaller.
        (float min, float max, Rect view) Span(int axis)
        {
            var viewRt = content.parent as RectTransform ?? GetComponent<RectTransform>();
            var view = viewRt.rect;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float min = float.MaxValue, max = float.MinValue;
            foreach (var c in corners)
            {
                float p = viewRt.InverseTransformPoint(c)[axis];
                min = Mathf.Min(min, p);
                max = Mathf.Max(max, p);
            }
            float excess = view.size[axis] - (max - min);
            if (excess > 0f) { min -= excess * content.pivot[axis]; max += excess * (1f - content.pivot[axis]); }
            return (min, max, view);
        }

        void Shift(int axis, float by)
        {
            var p = content.localPosition;
            p[axis] += by;
            content.localPosition = p;
        }
    }
}
