// The main menu's settings panel (MainMenuManager.settingsPanel), as the inspector set it up: SettingsMenu
// with a tab and a page each for the player name, graphics, audio and controls, and the controls' rebinding.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class SettingsPanel
{
    // The rows of the controls page: an action of the "Player" map, or "Action:part" for a composite's part.
    const string Rebindable = "Move:up Move:down Move:left Move:right Jump Crouch Aim Attack Interact Build DeleteBuild "
        + "Cancel Pause MoveMast:left MoveMast:right Zoom PushToTalk QuestPopUp QuestInv Inventory";

    /// <summary>
    /// Builds the panel under canvas and hands the back button out to the caller. It wires each
    /// SettingsMenu field by name through Fields.Set. The tab loop runs first because the page code
    /// below reaches pages 0 to 3 by index.
    /// </summary>
    public static GameObject Build(Transform canvas, out Button backButton)
    {
        var panel = Ui.Panel("SettingsPanel", canvas);
        var menu = panel.AddComponent<SettingsMenu>();
        backButton = Ui.Button("BackSettingsButton", panel.transform, "Back");

        // Tabs (SettingsMenu.buttons) over the pages (SettingsMenu.contents) of a scroll view; each tab's
        // toggle keeps the chosen one highlighted.
        var scroll = Ui.Object("SettingsScroll", panel.transform).AddComponent<ScrollRect>();
        var view = Ui.Object("Viewport", scroll.transform);
        var tabs = new List<Button>();
        var toggles = new List<Toggle>();
        var pages = new List<GameObject>();
        // Each tab and its page are added in the same pass, so tabs[i] and pages[i] match, and
        // SettingsMenu gets them in that order. pages[0] is General, pages[1] Graphics, pages[2]
        // Audio and pages[3] Controls, only because of the order of this array.
        foreach (var name in new[] { "General", "Graphics", "Audio", "Controls" })
        {
            var tab = Ui.Button(name + "Tab", panel.transform, name);
            var toggle = tab.gameObject.AddComponent<Toggle>();
            // Only the first tab starts on, since tabs.Count is 0 only in the first pass; the tab
            // is added at the end of each pass.
            toggle.isOn = tabs.Count == 0;
            var highlight = tab.gameObject.AddComponent<ToggleHighlightStaysActive>();
            Fields.Set(highlight, "m_toggle", toggle);
            Fields.Set(highlight, "m_imageKeepFocus", tab.targetGraphic);
            // The lambda captures this pass's toggle, because a foreach variable is fresh in each
            // pass. It also holds the toggles list itself, so a click sees all four toggles. It
            // turns the clicked tab's toggle on and each of the others off.
            tab.onClick.AddListener(() => toggles.ForEach(t => t.isOn = t == toggle));
            tabs.Add(tab);
            toggles.Add(toggle);
            pages.Add(Ui.Object(name + "Page", view.transform));
        }
        Fields.Set(menu, "buttons", tabs);
        Fields.Set(menu, "contents", pages);
        Fields.Set(menu, "scrollRect", scroll);

        // General: the player name, its field showing the name in its text.
        var player = Ui.Object("PlayerName", pages[0].transform);
        player.AddComponent<PlayerNameInput>();
        Ui.Text("PlayerNameLabel", player.transform, "Player name");
        var field = Ui.InputField("PlayerNameField", player.transform);
        var shown = Ui.Text("PlayerNameText", field.transform);
        // Each change to the field is copied into PlayerNameText, the separate text made under the
        // field just above.
        field.onValueChanged.AddListener(text => shown.text = text);
        Ui.Button("RandomNameButton", player.transform, "Random");

        var graphics = pages[1].transform;
        // Each pair is the SettingsMenu field the row binds to and the row's object name:
        // ("vSyncCheckbox", "VSync") builds a VSync row whose SettingCheckbox goes into
        // vSyncCheckbox.
        foreach (var (fieldName, name) in new[] { ("resolutionArrows", "Resolution"), ("displayModeArrows", "DisplayMode"),
            ("fpsLimitArrows", "FrameRate"), ("antiAliasingArrows", "AntiAliasing"), ("textureQualityArrows", "TextureQuality"),
            ("shadowQualityArrows", "ShadowQuality") })
            Fields.Set(menu, fieldName, Arrows(name, graphics));
        foreach (var (fieldName, name) in new[] { ("vSyncCheckbox", "VSync"), ("anisotropicFilteringCheckbox", "AnisotropicFiltering"),
            ("motionBlurCheckbox", "MotionBlur"), ("bloomCheckbox", "Bloom"), ("depthOfFieldCheckbox", "DepthOfField"),
            ("ambientOcclusionCheckbox", "AmbientOcclusion") })
            Fields.Set(menu, fieldName, Checkbox(name, graphics));

        // Audio: the volumes (three of them tinted by SliderColoration), push-to-talk, the sound devices.
        var audio = pages[2].transform;
        var sliders = new List<Slider>();
        // Five rows. Each slider is appended to sliders, so indices 0, 1 and 2 are master, music
        // and effects.
        foreach (var (fieldName, name) in new[] { ("masterVolumeSlider", "MasterVolume"), ("musicVolumeSlider", "MusicVolume"),
            ("effectVolumeSlider", "EffectsVolume"), ("voiceVolumeSlider", "VoiceVolume"), ("ambientVolumeSlider", "AmbienceVolume") })
        {
            var row = Ui.Object(name, audio);
            var volume = row.AddComponent<SettingAudioSlider>();
            Fields.Set(volume, "label", Ui.Text(name + "Label", row.transform));
            sliders.Add(Ui.Slider(name + "Slider", row.transform));
            // sliders[^1] is the slider added on the line above, this row's own.
            Fields.Set(volume, "slider", sliders[^1]);
            Fields.Set(volume, "valueText", Ui.Text(name + "Value", row.transform));
            Fields.Set(menu, fieldName, volume);
        }
        // The tint takes the first three sliders as red, green and blue, so it follows the order
        // of the array above: master, music, effects.
        var coloration = audio.gameObject.AddComponent<SliderColoration>();
        Fields.Set(coloration, "sliderRed", sliders[0]);
        Fields.Set(coloration, "sliderGreen", sliders[1]);
        Fields.Set(coloration, "sliderBlue", sliders[2]);
        Fields.Set(menu, "pushToTalkCheckbox", Checkbox("PushToTalk", audio));
        Device("OutputDevice", audio, true);
        Device("InputDevice", audio, false);

        BuildControls(canvas, pages[3].transform);
        return panel;
    }

    /// <summary>
    /// One setting row whose children are, in order, label, left button, value text and right
    /// button. It returns the component so the caller can store it in a menu field.
    /// </summary>
    static SettingArrows Arrows(string name, Transform parent)
    {
        var row = Ui.Object(name, parent);
        var arrows = row.AddComponent<SettingArrows>();
        Fields.Set(arrows, "labelText", Ui.Text(name + "Label", row.transform));
        Fields.Set(arrows, "leftButton", Ui.Button(name + "Left", row.transform));
        Fields.Set(arrows, "valueText", Ui.Text(name + "Value", row.transform));
        Fields.Set(arrows, "rightButton", Ui.Button(name + "Right", row.transform));
        return arrows;
    }

    /// <summary>
    /// The check image sits under the toggle button, so it is drawn on it. The on and off sprites
    /// are blanks made by Ui.Blank under those names.
    /// </summary>
    static SettingCheckbox Checkbox(string name, Transform parent)
    {
        var row = Ui.Object(name, parent);
        var box = row.AddComponent<SettingCheckbox>();
        Fields.Set(box, "labelText", Ui.Text(name + "Label", row.transform));
        var button = Ui.Button(name + "Checkbox", row.transform);
        Fields.Set(box, "toggleButton", button);
        Fields.Set(box, "stateImage", Ui.Image(name + "Check", button.transform));
        Fields.Set(box, "onSprite", Ui.Blank("CheckboxOn"));
        Fields.Set(box, "offSprite", Ui.Blank("CheckboxOff"));
        return box;
    }

    /// <summary>
    /// The output flag picks the label text and is also stored in isOutputDevice. The two calls in
    /// Build pass true for output and false for input.
    /// </summary>
    static void Device(string name, Transform parent, bool output)
    {
        var row = Ui.Object(name, parent);
        var selector = row.AddComponent<AudioDeviceSelectorAdvanced>();
        Ui.Text(name + "Label", row.transform, output ? "Output device" : "Input device");
        Fields.Set(selector, "leftArrowButton", Ui.Button(name + "Left", row.transform));
        Fields.Set(selector, "deviceNameText", Ui.Text(name + "Name", row.transform));
        Fields.Set(selector, "rightArrowButton", Ui.Button(name + "Right", row.transform));
        Fields.Set(selector, "isOutputDevice", output);
    }

    // The controls page: a curved grid of rows, each a card ("Rebind_Jump", "Rebind_MoveUp"...) whose
    // "RightArrow" starts the rebind and shows the binding's icon; a click on the card is passed to it.
    // The manager sits on its own object of the canvas, active from the menu's start, so its Start
    // restores the saved overrides then rather than once the page is first opened.
    static void BuildControls(Transform canvas, Transform page)
    {
        var grid = Ui.Object("ControlsGrid", page);
        grid.AddComponent<GridLayoutGroup>().cellSize = new Vector2(220f, 120f);
        grid.AddComponent<CurvedGridLayoutCorrector>();
        var prompt = Ui.Panel("RebindPrompt", page);

        var manager = Ui.Object("ControlRebindingManager", canvas).AddComponent<ControlRebindingManager>();
        manager.rebindPanel = prompt;
        manager.rebindPanelText = Ui.Text("RebindPromptText", prompt.transform);
        manager.inputActions = InputSystem.actions;
        // Rebindable holds single spaces and no trailing one, so Split(' ') gives one entry per
        // row and no empty entries. Each entry yields a card under the grid and a ControlBinding
        // that points at that card.
        manager.controlBindings = Rebindable.Split(' ').Select(entry =>
        {
            // "Move:up" splits into ["Move", "up"], giving the card "Rebind_MoveUp", the label
            // "Move up" and the part "up". "Jump" has no colon, so part is "", the card is
            // "Rebind_Jump" and the label "Jump " trims to "Jump".
            var parts = entry.Split(':');
            string part = parts.Length > 1 ? parts[1] : "";
            var row = Ui.Object("Rebind_" + parts[0] + (part.Length > 0 ? char.ToUpper(part[0]) + part.Substring(1) : ""), grid.transform);
            Ui.Text(row.name + "Label", row.transform, (parts[0] + " " + part).Trim());
            var arrow = Ui.Button("RightArrow", row.transform, "?");
            Ui.Image("Icon", arrow.transform);
            // The listener is bound to the arrow's onClick.Invoke, so a click on the card runs
            // every listener the arrow has at click time, including any added later.
            row.AddComponent<Button>().onClick.AddListener(arrow.onClick.Invoke);
            return new ControlBinding { prefab = row, actionName = parts[0], compositePartName = part };
        }).ToList();
        // One 4 by 4 texture backs every blank sprite made below.
        var texture = new Texture2D(4, 4);
        // GetFields() with no flags lists public fields only. Each public Sprite field of the
        // manager gets a blank sprite named after that field.
        foreach (var f in typeof(ControlRebindingManager).GetFields().Where(f => f.FieldType == typeof(Sprite)))
            f.SetValue(manager, Ui.Blank(f.Name, texture));
        // The reset button calls the manager's ResetToDefaults directly and sits on the controls
        // page itself, outside the grid.
        Ui.Button("ResetBindings", page, "Reset to defaults", manager.ResetToDefaults);
    }
}
