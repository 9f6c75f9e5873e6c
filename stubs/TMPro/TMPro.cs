// Stand-in for the TextMesh Pro library: text and its settings are kept, nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Bottom, Midline }
    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string current = "";
        OnChangeEvent changed = new OnChangeEvent();
        public OnChangeEvent onValueChanged => changed;
        public OnValidateInput onValidateInput { get; set; }
        public class SubmitEvent : UnityEvent<string> { }
        // Raised with the text when the player leaves the field (the host's "type" ends with it).
        SubmitEvent ended = new SubmitEvent();
        public SubmitEvent onEndEdit => ended;

        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        // Not part of Unity's API: types the characters at the end of the text as a keyboard would,
        // each one offered to onValidateInput first and dropped when it answers '\0'.
        public void SimulateTyping(string typed)
        {
            if (!interactable) return;
            foreach (char key in typed)
            {
                char c = onValidateInput != null ? onValidateInput(current, current.Length, key) : key;
                if (c != '\0') text = current + c;
            }
        }
    }
}
