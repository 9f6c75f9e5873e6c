using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.Events;
using FMOD;

/// <summary>
/// Volume slider for one FMOD VCA, shown 0 to 100 and stored as 0 to 1.
/// </summary>
public class SettingAudioSlider : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI valueText;

    private bool initialized;
    private FMOD.Studio.VCA vca;
    private System.Action<float, FMOD.Studio.VCA> onValueChanged;

    /// <summary>
    /// Initialize FMOD VCA slider settings.
    /// </summary>

    public void Init(string labelText, // Main label for the setting.
                     string vcaKey, // the key associated with the vca in fmod
                     System.Func<VCA, float> loadCallback, // the function to call to get the current vca value
                     System.Action<float, VCA> changeCallback) // the function to call when the value of the vca needs to change
    {
        // Init runs once; later calls are ignored so listeners are not added twice.
        if (initialized) return;
        initialized = true;

        vca = RuntimeManager.GetVCA(vcaKey);

        label.text = labelText;
        onValueChanged = changeCallback;

        slider.minValue = 0f;
        slider.maxValue = 100f;
        slider.wholeNumbers = true;
        slider.onValueChanged.AddListener(OnValueChanged);

        // Example: a loaded volume of 0.75 sets the slider to 75.
        slider.value = loadCallback != null ? loadCallback(vca) * 100f : 0f;

        // This will update the text underneath the slider the first time
        OnValueChanged(slider.value);
    }

    private void OnValueChanged(float value)
    {
        valueText.text = value.ToString("0") + "%";
        // Example: 40 on the slider becomes a volume of 0.4.
        float vcaValue = value / 100f;

        // Without a change callback, the text updates but the volume is neither set nor saved.
        if (onValueChanged != null)
        {
            vca.setVolume(vcaValue); // Settings it will take effect immeadiatly
            onValueChanged(vcaValue, vca);

            // Save settings to file
            SaveManager.Instance.WriteSettingsToFile();
        }
    }

    private void OnDestroy()
    {
        if (slider != null)
            slider.onValueChanged.RemoveListener(OnValueChanged);
    }
}
