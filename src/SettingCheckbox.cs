/*
 * Shows a boolean setting as a button whose image swaps between two sprites. Each click flips the
 * value, refreshes the image, passes the new value to the callback given to Init, then writes
 * settings to file. Init must run first and does not call the callback itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class SettingCheckbox : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private Button toggleButton;
    [SerializeField] private Image stateImage;

    [Header("Sprites")]
    [SerializeField] private Sprite onSprite;
    [SerializeField] private Sprite offSprite;

    [Header("Colors")]
    [SerializeField] private Color onColor = Color.red;
    [SerializeField] private Color offColor = new Color(1, 1, 1, 0); // transparent
    private bool currentValue;
    private Action<bool> onValueChanged;

    public void Init(string label, bool defaultValue, Action<bool> callback)
    {
        labelText.text = label;
        currentValue = defaultValue;
        onValueChanged = callback;

        UpdateUI();

        // Clearing first keeps a repeated Init from stacking Toggle handlers, which would flip the
        // value twice per click.
        toggleButton.onClick.RemoveAllListeners();
        toggleButton.onClick.AddListener(Toggle);
    }

    private void Toggle()
    {
        currentValue = !currentValue;
        UpdateUI();
        // The callback runs before the file write, so any setting it changes is included in that
        // write.
        onValueChanged?.Invoke(currentValue);

        // Save settings to file
        SaveManager.Instance.WriteSettingsToFile();
    }

    private void UpdateUI()
    {
        if (stateImage != null)
        {
            stateImage.sprite = currentValue ? onSprite : offSprite;
        }
    }
}
