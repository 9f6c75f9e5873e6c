// Builds the UI objects of the host's scenes as the editor would have saved them: a RectTransform each,
// with the components the scripts look for.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Ui
{
    public static GameObject Object(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static Canvas Canvas(string name)
    {
        var canvas = Object(name, null).AddComponent<Canvas>();
        canvas.gameObject.AddComponent<CanvasScaler>();
        return canvas;
    }

    public static GameObject Panel(string name, Transform parent, bool active = true)
    {
        var panel = Object(name, parent, active);
        panel.AddComponent<Image>();
        return panel;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Object(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent) => Object(name, parent).AddComponent<Image>();

    /// <summary>A button with its caption in a child text named "Text"; the listener, if any, is its onClick.</summary>
    public static Button Button(string name, Transform parent, string caption = null, Action onClick = null)
    {
        var go = Object(name, parent);
        var button = go.AddComponent<Button>();
        button.targetGraphic = go.AddComponent<Image>();
        if (caption != null) Text("Text", go.transform, caption);
        if (onClick != null) button.onClick.AddListener(() => onClick());
        return button;
    }

    public static TMP_InputField InputField(string name, Transform parent, string text = "")
    {
        var field = Object(name, parent).AddComponent<TMP_InputField>();
        field.text = text;
        return field;
    }

    public static Slider Slider(string name, Transform parent, float min = 0f, float max = 1f)
    {
        var slider = Object(name, parent).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.fillRect = Image("Fill", slider.transform).rectTransform;
        return slider;
    }

    public static Toggle Toggle(string name, Transform parent, bool on = false)
    {
        var toggle = Object(name, parent).AddComponent<Toggle>();
        toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
        toggle.isOn = on;
        return toggle;
    }

    /// <summary>A placeholder sprite named after what it stands for: the whole texture (a blank 4 pixel one
    /// if none is given).</summary>
    public static Sprite Blank(string name, Texture2D texture = null)
    {
        texture ??= new Texture2D(4, 4);
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
