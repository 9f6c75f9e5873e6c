/*
 * Drives the main menu's settings panel with Game.Do commands, then checks the live engine state
 * (frame rate, quality, screen, FMOD VCA volumes, input bindings) and the JSON written to
 * Settings.json. Start resets input, restarts the menu scene and opens the panel; with keepData
 * true a later start reads the saved file back. Each test changes values, checks them live and on
 * disk, then restarts to see whether they persist. Text, File and Volume read a label, the saved
 * file and a VCA's volume.
 */
using System.IO;
using FMODUnity;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Jobs 2 (Settings) and 3 (Rebind controls), through the main menu's settings panel.
public class SettingsTests
{
    // A fresh start of the menu (a new SaveManager reads Settings.json, the actions are read afresh), settings open.
    static void Start(bool keepData, bool open = true)
    {
        HostInput.Reset();
        // With keepData false no Settings.json survives, so the next SaveManager falls back to its
        // defaults; the null case of the theory relies on this.
        Game.Start(Scenes.MainMenu, keepData);
        // One frame lets the opened panel fill its labels before a test reads them.
        if (open) Game.Do("click SettingsButton", "frames 1");
    }

    static string Text(string name) => Game.Find(name).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Read from disk on every call, so it shows what has been saved up to that moment.
    /// </summary>
    static JObject File() => JObject.Parse(System.IO.File.ReadAllText(Path.Combine(Game.DataPath, "Settings.json")));
    static float Volume(string vca) { RuntimeManager.GetVCA(vca).getVolume(out float v); return v; }

    [Fact]
    public void SettingsChangedOnThePanelAreAppliedSavedAndReadBackByAFreshStart()
    {
        // A known starting mode makes one step left land on a known value: 1920x1080
        // FullScreenWindow becomes 1680x1050 Windowed.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        Start(false);
        // From the defaults checked in the theory below: 60 fps goes right to 120, Native texture
        // goes left to High, High shadows go left to Medium, and x2 anti-aliasing goes right to
        // x4. The Audio tab gets a frame to list its devices before the device buttons are
        // clicked.
        Game.Do("click GraphicsTab", "click FrameRateRight", "click VSyncCheckbox", "click ResolutionLeft", "click DisplayModeLeft",
            "click TextureQualityLeft", "click ShadowQualityLeft", "click AntiAliasingRight", "click AudioTab", "frames 1",
            "click OutputDeviceRight", "click InputDeviceRight", "click PushToTalkCheckbox");
        // The sliders run on a 0 to 100 scale: 40 becomes a VCA volume of 0.4 and the label "40%".
        Game.Find("MasterVolumeSlider").GetComponent<Slider>().value = 40;
        Game.Find("MusicVolumeSlider").GetComponent<Slider>().value = 25;
        Game.Do("click GeneralTab", "frames 1");
        // The field is cleared first, so the typed text becomes the whole name.
        Game.Find("PlayerNameField").GetComponent<TMP_InputField>().text = "";
        Game.Do("type PlayerNameField Captain");

        Assert.Equal((120, 0, 1680, 1050, FullScreenMode.Windowed), (Application.targetFrameRate, QualitySettings.vSyncCount, Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal((1, ShadowQuality.HardOnly, ShadowResolution.Medium, 4), (QualitySettings.globalTextureMipmapLimit, QualitySettings.shadows, QualitySettings.shadowResolution, QualitySettings.antiAliasing));
        Assert.Equal((0.4f, 0.25f), (Volume("vca:/Master"), Volume("vca:/Music")));
        var saved = File();
        Assert.Equal("Captain", (string)saved["playerName"]);
        // In the file, Windowed is stored as 0, High texture as 3 and Medium shadows as 1.
        Assert.Equal((120, false, 1680, 0, 3, 1, 4), ((int)saved["fps"], (bool)saved["vSync"], (int)saved["windowWidth"], (int)saved["displayMode"], (int)saved["textureQuality"], (int)saved["shadowQuality"], (int)saved["antiAliasingSamples"]));
        Assert.Equal((0.4f, 0.25f, false), ((float)saved["volumeMaster"], (float)saved["volumeMusic"], (bool)saved["pushToTalk"]));
        Assert.Equal(("Default Output", "Default Microphone"), ((string)saved["outputDriver"]["name"], (string)saved["inputDriver"]["name"]));

        // The next start reads them back and applies them before the panel opens; the panel shows them.
        Application.targetFrameRate = -1;
        // Resetting the live values means the checks after the restart pass only if loading the
        // file reapplies them.
        RuntimeManager.GetVCA("vca:/Master").setVolume(1f);
        // The panel stays closed here, so the frame rate and volume come from the start itself and
        // not from the panel.
        Start(true, open: false);
        Assert.Equal((120, 0.4f), (Application.targetFrameRate, Volume("vca:/Master")));
        Game.Do("click SettingsButton", "frames 1");
        Assert.Equal("Captain", SaveManager.Settings.playerName);
        Assert.Equal("Captain", Text("PlayerNameText"));
        Game.Do("click GraphicsTab");
        Assert.Equal(("120", "1680x1050", "Windowed", "High", "Medium", "x4"), (Text("FrameRateValue"), Text("ResolutionValue"), Text("DisplayModeValue"), Text("TextureQualityValue"), Text("ShadowQualityValue"), Text("AntiAliasingValue")));
        // The VSync state shows only as the checkbox sprite.
        Assert.Equal("CheckboxOff", Game.Find("VSyncCheck").GetComponent<Image>().sprite.name);
        Game.Do("click AudioTab", "frames 1");
        Assert.Equal(("40%", "25%", "Default Output", "Default Microphone"), (Text("MasterVolumeValue"), Text("MusicVolumeValue"), Text("OutputDeviceName"), Text("InputDeviceName")));
        Assert.Equal("CheckboxOff", Game.Find("PushToTalkCheck").GetComponent<Image>().sprite.name);
    }

    // Without a file the defaults hold with a random name; a file of JSON null, or a truncated one, gives the defaults
    // named "Player".
    // The name field takes at most 16 letters, digits, spaces or commas.
    [Theory]
    [InlineData(null)]
    [InlineData("null")]
    [InlineData("{\"fps\": 12")]
    public void AMissingOrNullSettingsFileGivesTheDefaultsAndTheNameFieldKeepsItsLimit(string contents)
    {
        // This first start clears old data; the file is written afterwards and kept by
        // Start(true).
        Game.Start(Scenes.MainMenu);
        if (contents != null) System.IO.File.WriteAllText(Path.Combine(Game.DataPath, "Settings.json"), contents);
        Start(true);
        if (contents == null) Assert.Contains(Text("PlayerNameText"), SaveManager.RANDOM_PLAYER_NAMES);
        else Assert.Equal("Player", Text("PlayerNameText"));
        Game.Do("click GraphicsTab");
        Assert.Equal(("60", "x2", "Native", "High"), (Text("FrameRateValue"), Text("AntiAliasingValue"), Text("TextureQualityValue"), Text("ShadowQualityValue")));

        Game.Do("click GeneralTab");
        Game.Find("PlayerNameField").GetComponent<TMP_InputField>().text = "";
        Game.Do("type PlayerNameField Captain!Of The Seven Seas");
        // '!' is dropped and the rest is cut at 16 characters: "CaptainOf The Seven Seas" keeps
        // "CaptainOf The Se".
        Assert.Equal("CaptainOf The Se", (string)File()["playerName"]);
    }

    [Fact]
    public void ARebindingOnThePanelFiresTheNewKeyIsSavedRestoredAndReset()
    {
        Start(false);
        var manager = Object.FindFirstObjectByType<ControlRebindingManager>();
        Sprite Icon() => Game.Find("Rebind_Jump").transform.Find("RightArrow/Icon").GetComponent<Image>().sprite;
        InputAction Jump() => InputSystem.actions.FindAction("Player/Jump");
        // Space is the default Jump key, so its sprite shows before any rebinding.
        Assert.Equal(manager.spaceKeySprite, Icon());

        Game.Do("click ControlsTab", "click Rebind_Jump", "frames 1");
        Assert.True(Game.Shown("RebindPrompt"));
        // The short wait lets the rebind finish and the prompt close.
        Game.Do("press k", "seconds 0.2");
        Assert.False(Game.Shown("RebindPrompt"));
        Assert.Equal(manager.kKeySprite, Icon());
        Game.Do("press k");
        Assert.True(Jump().WasPressedThisFrame());
        Game.Do("press space");
        // The rebinding replaces space rather than adding k beside it.
        Assert.False(Jump().WasPressedThisFrame());
        Assert.Contains("<Keyboard>/k", (string)File()["bindingsJson"]);

        Start(true);
        manager = Object.FindFirstObjectByType<ControlRebindingManager>();
        Assert.Equal(manager.kKeySprite, Icon());
        Game.Do("press k");
        Assert.True(Jump().WasPressedThisFrame());

        Game.Do("click ControlsTab", "click ResetBindings");
        // Resetting removes the override, and the saved bindingsJson becomes an empty string.
        Assert.Equal("<Keyboard>/space", Jump().bindings[0].effectivePath);
        Assert.Equal(manager.spaceKeySprite, Icon());
        Assert.Equal("", (string)File()["bindingsJson"]);

        // Escape cancels a rebind, as the prompt says: the prompt closes and the key stays.
        Game.Do("click Rebind_Jump", "frames 1", "press escape", "seconds 0.2");
        Assert.False(Game.Shown("RebindPrompt"));
        Assert.Equal("<Keyboard>/space", Jump().bindings[0].effectivePath);
    }

    // F5 lists the devices plugged in now and shows the chosen one, or "Default" when it is gone.
    [Fact]
    public void TheSoundDevicesAreListedAgainOnF5()
    {
        // A semicolon-separated list of two output devices; the two right clicks end on Dock.
        System.Environment.SetEnvironmentVariable("AUDIO_OUTPUT_DEVICES", "Speakers;Dock");
        try
        {
            Start(false);
            Game.Do("click AudioTab", "frames 1", "click OutputDeviceRight", "click OutputDeviceRight", "press f5");
            Assert.Equal("Dock", Text("OutputDeviceName"));
            System.Environment.SetEnvironmentVariable("AUDIO_OUTPUT_DEVICES", "Speakers");
            Game.Do("press f5");
            Assert.Equal("Default", Text("OutputDeviceName"));
        }
        finally { System.Environment.SetEnvironmentVariable("AUDIO_OUTPUT_DEVICES", null); }
    }
}
