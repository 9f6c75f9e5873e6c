/*
 * Drives a tabbed settings screen. Start makes every page active, wires each tab button to
 * SelectTab, initialises the graphics and audio controls, and then selects the first tab, which
 * hides the other pages. Each control is set up with a label, its option labels, a getter
 * returning the saved index, and a callback that writes the choice into SaveManager.Settings and,
 * for most graphics options, into Unity's Screen or QualitySettings. Resolution and display mode
 * only store the value on the callback's first call and change the screen on later calls. Controls
 * left unassigned are skipped by null checks.
 */
using System.Collections.Generic;
using System.Linq;
using CurvedUIUtility;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    [Header("Graphics Settings - Basic")]
    [SerializeField]
    private SettingCheckbox vSyncCheckbox;
    [SerializeField]
    private SettingArrows qualityArrows;
    
    [Header("Graphics Settings - Advanced")]
    [SerializeField]
    private SettingArrows resolutionArrows;
    [SerializeField]
    private SettingArrows displayModeArrows;
    [SerializeField]
    private SettingArrows fpsLimitArrows;
    [SerializeField]
    private SettingArrows antiAliasingArrows;
    
    [Header("Graphics Settings - Post Processing")]
    [SerializeField]
    private SettingArrows textureQualityArrows;
    [SerializeField]
    private SettingArrows shadowQualityArrows;
    [SerializeField]
    private SettingCheckbox anisotropicFilteringCheckbox;
    [SerializeField]
    private SettingCheckbox motionBlurCheckbox;
    [SerializeField]
    private SettingCheckbox bloomCheckbox;
    [SerializeField]
    private SettingCheckbox depthOfFieldCheckbox;
    [SerializeField]
    private SettingCheckbox ambientOcclusionCheckbox;
    
    [Header("Audio Settings - Sliders")]
    [SerializeField]
    private SettingAudioSlider masterVolumeSlider;
    [SerializeField]
    private SettingAudioSlider musicVolumeSlider;
    [SerializeField]
    private SettingAudioSlider soundEffectsVolumeSlider;
    [SerializeField]
    private SettingAudioSlider voiceVolumeSlider;
    [SerializeField]
    private SettingAudioSlider ambientVolumeSlider;
    [SerializeField]
    private SettingAudioSlider effectVolumeSlider;
    [SerializeField]
    private SettingCheckbox pushToTalkCheckbox;
    
    [Header("UI")]
    [SerializeField]
    private List<Button> buttons;
    [SerializeField]
    private List<GameObject> contents;
    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Starts at -1 so the first SelectTab(0) is not skipped by the same-index check.
    /// </summary>
    private int currentIndex = -1;

    /// <summary>
    /// Filled in InitGraphicsSettings with one entry per width and height; the resolution arrows'
    /// indexes point into this array and its matching resolutionLabels.
    /// </summary>
    private Resolution[] resolutions;
    private List<string> resolutionLabels = new List<string>();
    private readonly List<string> displayModes = new() { "Windowed", "Borderless", "Fullscreen" };
    /// <summary>
    /// Matched by position with fpsLabels, so index 5 stores 0 under the label "Unlimited".
    /// </summary>
    private readonly List<int> fpsLimits = new() { 30, 60, 120, 144, 240, 0 };
    private readonly List<string> fpsLabels = new() { "30", "60", "120", "144", "240", "Unlimited" };
    /// <summary>
    /// Sample counts matched by position with aaLabels; 0 is shown as "Off".
    /// </summary>
    private readonly List<int> aaLevels = new() { 0, 2, 4, 8 };
    private readonly List<string> aaLabels = new() { "Off", "x2", "x4", "x8" };

    private void Start()
    {
        // Activate all contents for layout setup
        foreach (GameObject page in contents)
        {
            page.SetActive(true);
        }

        // Button reassignment
        for (int i = 0; i < buttons.Count; i++)
        {
            // Copies the loop variable so each listener captures its own tab index rather than the
            // shared counter.
            int index = i;
            buttons[i].onClick.AddListener(() => SelectTab(index));
        }

        // Graphics initialization
        InitGraphicsSettings();
        InitAudioSettings();

        // Runs after the init calls, so every page has been active during setup before all but the
        // first are hidden.
        SelectTab(0);
    }

    private void InitGraphicsSettings()
    {
        if (vSyncCheckbox != null)
        {
            vSyncCheckbox.Init("V-Sync", SaveManager.Settings.vSync, value =>
            {
                SaveManager.Settings.vSync = value;
                // A vSyncCount of 1 syncs to every vertical blank; 0 turns syncing off.
                QualitySettings.vSyncCount = value ? 1 : 0;
            });
        }

        if (resolutionArrows != null)
        {
            // Screen.resolutions can list one size several times, once per refresh rate; grouping
            // by width and height keeps the first entry of each size.
            resolutions = Screen.resolutions
                .GroupBy(r => new { r.width, r.height })
                .Select(g => g.First())
                .ToArray();
            resolutionLabels.Clear();
            
            foreach (Resolution r in resolutions)
               resolutionLabels.Add($"{r.width}x{r.height}");

            bool firstApply = true;
            resolutionArrows.Init("Resolution", resolutionLabels, () => 
                {
                    // Uses the current screen size when either saved dimension is -1; otherwise it
                    // uses the saved width and height.
                    int idx = System.Array.FindIndex(resolutions, r => 
                        (SaveManager.Settings.windowWidth == -1 || 
                         SaveManager.Settings.windowHeight == -1) 
                        ? (r.width == Screen.currentResolution.width && 
                           r.height == Screen.currentResolution.height) 
                        : (r.width == SaveManager.Settings.windowWidth && 
                           r.height == SaveManager.Settings.windowHeight));
                        
                    // Example: a saved 1366x768 that is not in the list falls back to the last
                    // entry.
                    if (idx < 0)
                        idx = resolutions.Length - 1;
                    
                    return idx;
                }, index =>
            {
                // The chosen size is saved even on the first call, when the screen itself is left
                // unchanged.
                Resolution r = resolutions[index];
                SaveManager.Settings.windowWidth = r.width;
                SaveManager.Settings.windowHeight = r.height;

                if (firstApply)
                {
                    firstApply = false;
                    return;
                }
                
                // Passes the current fullScreenMode, so changing the resolution does not change
                // the display mode.
                Screen.SetResolution(r.width, r.height, Screen.fullScreenMode);
            });
        }

        if (displayModeArrows != null)
        {
            // Windowed maps to 0 and FullScreenWindow to 1; every other mode, including
            // MaximizedWindow, maps to 2.
            int displayIndex = Screen.fullScreenMode switch
            {
                FullScreenMode.Windowed => 0,
                FullScreenMode.FullScreenWindow => 1,
                _ => 2
            };

            bool firstApply = true;
            // A saved displayMode of -1 means no choice yet, so the index derived from the current
            // mode is shown.
            displayModeArrows.Init("Display Mode", displayModes, 
                () => SaveManager.Settings.displayMode == -1 ? 
                    displayIndex : SaveManager.Settings.displayMode, 
                index =>
            {
                SaveManager.Settings.displayMode = index;

                if (firstApply)
                {
                    firstApply = false;
                    return;
                }
                
                // The reverse mapping; 2 and any other index select ExclusiveFullScreen.
                Screen.fullScreenMode = index switch
                {
                    0 => FullScreenMode.Windowed,
                    1 => FullScreenMode.FullScreenWindow,
                    _ => FullScreenMode.ExclusiveFullScreen
                };
            });
        }
        
        if (fpsLimitArrows != null)
        {
            fpsLimitArrows.Init("FPS Limit", fpsLabels, () =>
                {
                    // A saved rate that is not in the list, such as 75, falls back to the last
                    // index, "Unlimited".
                    int idx = fpsLimits.IndexOf(SaveManager.Settings.fps);
                    
                    if (idx < 0)
                        idx = fpsLimits.Count - 1;

                    return idx;
                }, index =>
            {
                SaveManager.Settings.fps = fpsLimits[index];
                // The same value is saved and applied, so choosing "Unlimited" sets
                // targetFrameRate to 0.
                Application.targetFrameRate = fpsLimits[index];
            });
        }
        
        if (antiAliasingArrows != null)
        {
            antiAliasingArrows.Init("Anti-Aliasing", aaLabels, () =>
                {
                    // An unknown saved sample count falls back to index 0, "Off".
                    int idx = aaLevels.IndexOf(SaveManager.Settings.antiAliasingSamples);
                    
                    if (idx < 0)
                        idx = 0;

                    return idx;
                }, index =>
            {
                SaveManager.Settings.antiAliasingSamples = aaLevels[index];
                QualitySettings.antiAliasing = aaLevels[index];
            });
        }
        
        if (textureQualityArrows != null)
        {
            textureQualityArrows.Init("Texture Quality", new List<string> 
                { "Very Low", "Low", "Medium", "High", "Native" }, 
                () => SaveManager.Settings.textureQuality, index =>
            {
                SaveManager.Settings.textureQuality = index;
                // The mipmap limit is the number of mip levels skipped: "Native" (index 4) gives
                // 0, full resolution, and "Very Low" (index 0) gives 4.
                QualitySettings.globalTextureMipmapLimit = 4 - index;
            });
        }
        
        if (shadowQualityArrows != null)
        {
            shadowQualityArrows.Init("Shadow Quality", 
                new List<string> { "Low", "Medium", "High", "Ultra" }, 
                () => SaveManager.Settings.shadowQuality, index =>
            {
                SaveManager.Settings.shadowQuality = index;

                // Index 0 turns shadows off without touching shadowResolution; indexes outside 0–3
                // are saved but apply nothing.
                switch (index)
                {
                    case 0:
                        QualitySettings.shadows = ShadowQuality.Disable;
                        break;
                    case 1:
                        QualitySettings.shadows = ShadowQuality.HardOnly;
                        QualitySettings.shadowResolution = ShadowResolution.Medium;
                        break;
                    case 2:
                        QualitySettings.shadows = ShadowQuality.All;
                        QualitySettings.shadowResolution = ShadowResolution.High;
                        break;
                    case 3:
                        QualitySettings.shadows = ShadowQuality.All;
                        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                        break;
                }
            });
        }

        if (anisotropicFilteringCheckbox != null)
        {
            anisotropicFilteringCheckbox.Init("Anisotropic Filtering", 
                SaveManager.Settings.anisotropicFiltering, enabled =>
            {
                SaveManager.Settings.anisotropicFiltering = enabled;
                // Enable turns on anisotropic filtering only for textures that request it; Disable
                // turns it off.
                QualitySettings.anisotropicFiltering = enabled ? 
                    AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
            });
        }
        
        // ! ALL EXPERIMENTAL - NO BOOL VALUES CURRENTLY APPLIED
        if (motionBlurCheckbox != null)
        {
            // The initial state is always false, ignoring any saved value, and toggling only
            // writes a log line.
            motionBlurCheckbox.Init("Motion Blur", false, isEnabled =>
            {
                Debug.Log("Motion Blur: " + (isEnabled ? "ON" : "OFF"));
            });
        }
        
        if (bloomCheckbox != null)
        {
            bloomCheckbox.Init("Bloom", false, isEnabled =>
            {
                Debug.Log("Bloom: " + (isEnabled ? "ON" : "OFF"));
            });
        }
        
        if (depthOfFieldCheckbox != null)
        {
            depthOfFieldCheckbox.Init("Depth of Field", false, isEnabled =>
            {
                Debug.Log("Depth of Field: " + (isEnabled ? "ON" : "OFF"));
            });
        }
        
        if (ambientOcclusionCheckbox != null)
        {
            ambientOcclusionCheckbox.Init("Ambient Occlusion", false, isEnabled =>
            {
                Debug.Log("Ambient Occlusion: " + (isEnabled ? "ON" : "OFF"));
            });
        }
    }

    /// <summary>
    /// Each slider is given a label, an FMOD VCA path, a getter and a setter; both lambdas ignore
    /// their vca argument and only read or write the matching saved volume field.
    /// </summary>
    private void InitAudioSettings()
    {
        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.Init("Master:", "vca:/Master", vca => 
                    SaveManager.Settings.volumeMaster, 
                (volume, vca) => SaveManager.Settings.volumeMaster = volume);
        }

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.Init("Music Volume:", "vca:/Music", vca => 
                    SaveManager.Settings.volumeMusic, 
                (volume, vca) => SaveManager.Settings.volumeMusic = volume);
        }
        
        if (voiceVolumeSlider != null)
        {
            voiceVolumeSlider.Init("Voice:", "vca:/Voice", vca => 
                    SaveManager.Settings.volumeVoice, 
                (volume, vca) => SaveManager.Settings.volumeVoice = volume);
        }
        
        if (ambientVolumeSlider != null)
        {
            ambientVolumeSlider.Init("Ambience:", "vca:/Ambience", vca => 
                    SaveManager.Settings.volumeAmbience, 
                (volume, vca) => SaveManager.Settings.volumeAmbience = volume);
        }

        if (effectVolumeSlider != null)
        {
            effectVolumeSlider.Init("Effects:", "vca:/Effects", vca => 
                    SaveManager.Settings.volumeEffects, 
                (volume, vca) => SaveManager.Settings.volumeEffects = volume);
        }

        // Only stored in the settings; nothing here applies it.
        if (pushToTalkCheckbox != null)
        {
            pushToTalkCheckbox.Init("Push to Talk:",
                SaveManager.Settings.pushToTalk, value =>
                {
                    SaveManager.Settings.pushToTalk = value;
                });
        }
    }

    /// <summary>
    /// Selecting the tab already shown does nothing. A negative or out-of-range index hides every
    /// page and leaves the scroll view unchanged.
    /// </summary>
    public void SelectTab(int index)
    {
        if (index == currentIndex) return;

        currentIndex = index;

        for (int i = 0; i < contents.Count; i++)
        {
            contents[i].SetActive(i == index);
        }

        if (scrollRect != null && index >= 0 && index < contents.Count)
        {
            // Points the shared scroll view at the visible page, since only one page is active at
            // a time.
            scrollRect.content = contents[index].GetComponent<RectTransform>();
            // A vertical normalised position of 1 is the top, so each newly selected tab opens
            // scrolled to the start.
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
