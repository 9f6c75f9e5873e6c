using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Job 18 (Emblem editor), opened from the main menu.
public class EmblemTests
{
    static EmblemEditorManager Editor => Game.Find("EmblemEditorPanel").GetComponent<EmblemEditorManager>();

    // The emblem's layers from the back: sprite, colour, place, scale, turn and size.
    static string[] Layers() => Game.Find("EmblemPreview").transform.Cast<Transform>().Select(t =>
    {
        var rect = (RectTransform)t;
        var image = t.GetComponent<Image>();
        return $"{image.sprite?.name} #{ColorUtility.ToHtmlStringRGBA(image.color)} at {rect.anchoredPosition} x{rect.localScale} {rect.eulerAngles.z:0}° {rect.sizeDelta}";
    }).ToArray();

    static string[] Labels() => Game.Find("LayersContent").transform.Cast<Transform>().Select(t => t.GetComponentInChildren<TMP_Text>().text).ToArray();

    // The last saved file of that kind (saves are named after the second they were made in).
    // The screen point DX, DY pixels off the object's place (the editor's canvas lies over the screen at its pixels).
    static string Off(Transform t, float dx, float dy) => FormattableString.Invariant($"{t.position.x + dx} {t.position.y + dy}");

    static string Saved(string extension) => Directory.GetFiles(Path.Combine(Game.DataPath, "Emblems"), "*" + extension).Max();

    static void Open()
    {
        HostInput.Reset();
        Game.Start(Scenes.MainMenu);
        Game.Do("click EmblemButton", "frames 1");
    }

    [Fact]
    public void AnEmblemIsMadeInTheEditorSavedAsPngAndJsonAndLoadedBack()
    {
        Open();
        Assert.False(Game.Shown("MainMenuPanel"));
        // Three layers: a circle, a C and a triangle, each recoloured; the triangle is moved, scaled and turned.
        Game.Do("click Circle_Button", "slide RedSlider 0.2", "click AddLayerButton", "click C_Button", "slide GreenSlider 0.5",
            "click AddLayerButton", "click Triangle_Button", "slide BlueSlider 0");
        var preview = Editor.emblemPreview;
        Game.Do("drag Layer_2 " + Off(preview, 100f, 50f), "mouse " + Off(preview, 100f, 50f), "scroll 120", "frames 1",
            "hold r", "frames 30", "release r", "frames 1");
        Assert.Equal(new[] { "Layer 1", "Layer 2", "Layer 3" }, Labels());
        Assert.Equal("#338000", Game.Find("ColorHexText").GetComponent<TMP_Text>().text);
        // The third row is dragged onto the first, then the first layer (the circle) is deleted.
        Game.Do("drag Layer 3 " + Off(Editor.layersContainer.GetChild(0), 0f, 0f), "click Layer 1/DeleteButton", "frames 1",
            "type DescriptionField My crest", "click SaveButton");
        var saved = new[]
        {
            "Triangle #338000FF at (100.00, 50.00) x(3.00, 3.00, 1.00) 300° (100.00, 100.00)",
            "C #3380FFFF at (0.00, 0.00) x(1.00, 1.00, 1.00) 0° (100.00, 100.00)",
        };
        Assert.Equal(saved, Layers());
        Assert.Equal(new[] { "Layer 3", "Layer 2" }, Labels());
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Saved(".png")).Take(4));

        // Changed after the save, then the file is loaded back through the load button's path field.
        Game.Do("click AddLayerButton", "click Square_Button", "type DescriptionField Other", "click LoadButton",
            "type LoadPathField " + Saved(".json"), "frames 1");
        Assert.Equal(saved, Layers());
        Assert.Equal(new[] { "Layer 1", "Layer 2" }, Labels());
        Assert.Equal("My crest", Editor.descriptionInput.text);
        // The loaded layers are edited as before: the back one is moved, and comes to the front while dragged.
        Game.Do("drag Layer " + Off(preview, 100f, 100f));
        Assert.Equal("Triangle #338000FF at (100.00, 100.00) x(3.00, 3.00, 1.00) 300° (100.00, 100.00)", Layers()[1]);
        // The first row (the triangle) dropped on the last one takes its slot, in the list and in the emblem.
        Game.Do("drag Layer 1 " + Off(Editor.layersContainer.GetChild(1), 0f, 0f));
        Assert.Equal(new[] { "Layer 2", "Layer 1" }, Labels());
        Assert.StartsWith("Triangle", Layers()[1]);
    }

    [Fact]
    public void TheEmblemJsonLoadsBackTheSavedLayersInOrderWithTheirSpritesColoursAndTransforms()
    {
        Open();
        var editor = Editor;
        // A blank half-clear layer, a turned and scaled letter, a moved shape, and a letter left as it was.
        Game.Do("slide AlphaSlider 0.5", "click AddLayerButton", "click Z_Button", "slide RedSlider 0");
        editor.emblemPreview.GetChild(1).GetComponent<EmblemElement>().SetRotation(-45f);
        editor.emblemPreview.GetChild(1).GetComponent<EmblemElement>().SetScale(2.5f);
        Game.Do("click AddLayerButton", "click Diamond_Button", "slide BlueSlider 0.25", "click AddLayerButton", "click A_Button");
        ((RectTransform)editor.emblemPreview.GetChild(2)).anchoredPosition = new Vector2(-120f, 35.5f);
        ((RectTransform)editor.emblemPreview.GetChild(2)).sizeDelta = new Vector2(80f, 60f);
        var made = Layers();
        Assert.Equal(new[] { "", "Z", "Diamond", "A" }, made.Select(l => l.Split(' ')[0]));

        Game.Do("type DescriptionField Round trip", "click SaveButton");
        string json = File.ReadAllText(Saved(".json"));
        Game.Do("click AddLayerButton", "click LoadButton", "type LoadPathField " + Saved(".json"), "frames 1");
        Assert.Equal(made, Layers());
        Assert.Equal("Round trip", editor.descriptionInput.text);
        // Saved again, the loaded emblem writes the same file.
        Game.Do("click SaveButton");
        Assert.Equal(json, File.ReadAllText(Saved(".json")));
    }
}
