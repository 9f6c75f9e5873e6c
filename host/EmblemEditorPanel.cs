// The main menu's emblem editor panel, as the inspector set it up: EmblemEditorManager with its preview, layer
// list and layer row prefab, shape and letter sprites, colour sliders, description, save and load; and the
// ShapeButtonCreator that fills the shape and letter boxes with a button each.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class EmblemEditorPanel
{
    // The placeholder art: generated white shapes, and blank letters named after their letter.
    static readonly string[] Shapes = { "Square", "Circle", "Triangle", "Diamond" };
    const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    /// <summary>The panel, hidden; its close button hides it and shows the menu's main panel again.</summary>
    public static GameObject Build(GameObject mainPanel)
    {
        // A screen-space overlay canvas of its own, which the engine keeps over the screen, its centre at the
        // screen's: a point on it is at the screen's pixel, as the drag scripts take it.
        var canvas = Ui.Canvas("EmblemCanvas");
        canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
        var panel = Ui.Panel("EmblemEditorPanel", canvas.transform, false);
        var editor = panel.AddComponent<EmblemEditorManager>();

        // The emblem (left) and the layer list (right), its rows stacked from the top.
        editor.emblemPreview = Rect(Ui.Object("EmblemPreview", panel.transform), new Vector2(-300f, 100f), new Vector2(400f, 400f));
        var layers = Ui.Object("LayersContent", panel.transform);
        Rect(layers, new Vector2(600f, 100f), new Vector2(300f, 600f));
        layers.AddComponent<VerticalLayoutGroup>();
        editor.layersContainer = layers.transform;
        editor.layerItemPrefab = LayerItem();
        editor.emblemElementPrefab = Element();
        Ui.Button("AddLayerButton", panel.transform, "Add layer", editor.AddNewLayer);
        Ui.Button("LayerUpButton", panel.transform, "Up", editor.MoveLayerUp);
        Ui.Button("LayerDownButton", panel.transform, "Down", editor.MoveLayerDown);

        // The shape and letter boxes, filled by ShapeButtonCreator.
        editor.shapesContainer = Ui.Object("ShapesContent", panel.transform).transform;
        editor.shapesContainer.gameObject.AddComponent<GridLayoutGroup>();
        editor.lettersContainer = Ui.Object("LettersContent", panel.transform).transform;
        editor.lettersContainer.gameObject.AddComponent<GridLayoutGroup>();
        editor.shapeSprites = Array.ConvertAll(Shapes, Shape);
        editor.letterSprites = Array.ConvertAll(Letters.ToCharArray(), c => Blank(c.ToString()));
        var creator = panel.AddComponent<ShapeButtonCreator>();
        creator.editorManager = editor;
        creator.buttonPrefab = ShapeButton();
        creator.shapesContainer = editor.shapesContainer;
        creator.lettersContainer = editor.lettersContainer;

        // The colour picker.
        editor.redSlider = Ui.Slider("RedSlider", panel.transform);
        editor.greenSlider = Ui.Slider("GreenSlider", panel.transform);
        editor.blueSlider = Ui.Slider("BlueSlider", panel.transform);
        editor.alphaSlider = Ui.Slider("AlphaSlider", panel.transform);
        editor.colorPreview = Ui.Image("ColorPreview", panel.transform);
        editor.colorHexText = Ui.Text("ColorHexText", panel.transform);

        // Description, save, and load: the load button shows the path field, whose end of edit loads that file.
        editor.descriptionInput = Ui.InputField("DescriptionField", panel.transform);
        var description = Ui.Text("DescriptionText", editor.descriptionInput.transform);
        editor.descriptionInput.onValueChanged.AddListener(text => description.text = text);
        Ui.Button("SaveButton", panel.transform, "Save", editor.SaveEmblem);
        var path = Ui.InputField("LoadPathField", panel.transform);
        path.gameObject.SetActive(false);
        path.onEndEdit.AddListener(editor.LoadEmblemFromJSON);
        Ui.Button("LoadButton", panel.transform, "Load", () => path.gameObject.SetActive(true));
        Ui.Button("BackEmblemButton", panel.transform, "Back", () => { panel.SetActive(false); mainPanel.SetActive(true); });
        return panel;
    }

    static RectTransform Rect(GameObject go, Vector2 position, Vector2 size)
    {
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    // A row of the layer list: its background and button, the label (first text in it), the layer's icon and
    // its delete button.
    static GameObject LayerItem()
    {
        using (Engine.Assets())
        {
            var row = Ui.Button("LayerItem", null).gameObject;
            Rect(row, Vector2.zero, new Vector2(300f, 50f));
            Ui.Text("Label", row.transform);
            Ui.Image("Icon", row.transform);
            Ui.Button("DeleteButton", row.transform, "X");
            return row;
        }
    }

    static GameObject Element()
    {
        using (Engine.Assets())
        {
            var element = Ui.Image("EmblemElement", null).gameObject;
            element.AddComponent<EmblemElement>();
            return element;
        }
    }

    // A shape or letter button: the sprite goes on its "Icon".
    static GameObject ShapeButton()
    {
        using (Engine.Assets())
        {
            var button = Ui.Button("ShapeButton", null).gameObject;
            Ui.Image("Icon", button.transform);
            return button;
        }
    }

    // A 32 pixel white shape on a clear ground.
    static Sprite Shape(string name)
    {
        const int size = 32;
        var texture = new Texture2D(size, size);
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float u = (x + 0.5f) / size - 0.5f, v = (y + 0.5f) / size - 0.5f;
                bool inside = name == "Circle" ? u * u + v * v <= 0.25f
                    : name == "Triangle" ? Mathf.Abs(u) <= (0.5f - v) / 2f
                    : name == "Diamond" ? Mathf.Abs(u) + Mathf.Abs(v) <= 0.5f
                    : true;
                texture.SetPixel(x, y, inside ? Color.white : Color.clear);
            }
        texture.Apply();
        return Ui.Blank(name, texture);
    }

    // A blank white 32 pixel square.
    static Sprite Blank(string name)
    {
        var texture = new Texture2D(32, 32);
        texture.SetPixels(Array.ConvertAll(new Color[32 * 32], c => Color.white));
        texture.Apply();
        return Ui.Blank(name, texture);
    }
}
