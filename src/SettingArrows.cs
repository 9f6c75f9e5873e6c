using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycling picker over a list of strings; the chosen index goes to the callback and is saved.
/// </summary>
public class SettingArrows : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;

    [Header("Debug")]
    [SerializeField] private bool showDebugLogs = false;

    private List<string> values;
    private int currentIndex = 0;
    private Action<int> onValueChanged;

    /// <summary>
    /// Initialize the setting arrows.
    /// </summary>
    /// <param name="label">Label for the setting</param>
    /// <param name="options">List of available value strings</param>
    /// <param name="loadCallback">Function to return the saved index</param>
    /// <param name="changeCallback">Function to call when the value changes</param>
    public void Init(string label, List<string> options, Func<int> loadCallback, Action<int> changeCallback)
    {
        labelText.text = label;
        values = options;
        onValueChanged = changeCallback;

        // Load the saved index
        currentIndex = loadCallback != null ? loadCallback() : 0;

        // Clamp to valid range
        currentIndex = Mathf.Clamp(currentIndex, 0, values.Count - 1);

        // Runs after the clamp; an empty options list gives index -1 and the lookup here would
        // throw.
        if (showDebugLogs)
            Debug.Log($"[SettingArrows] Init '{label}' - Loaded index: {currentIndex}, Value: {values[currentIndex]}");

        // Remove previous listeners if re-initializing
        leftButton.onClick.RemoveAllListeners();
        // Clearing first keeps repeated Init calls from stacking listeners.
        rightButton.onClick.RemoveAllListeners();

        // Add new listeners
        leftButton.onClick.AddListener(Previous);
        rightButton.onClick.AddListener(Next);

        UpdateUI();
        // Runs the callback at Init without writing the file, so the loaded value takes effect.
        onValueChanged?.Invoke(currentIndex); // Apply value at init too
    }

    private void Previous()
    {
        // Adding Count keeps the operand non-negative; with 3 options index 0 wraps to 2.
        currentIndex = (currentIndex - 1 + values.Count) % values.Count;

        if (showDebugLogs)
            Debug.Log($"[SettingArrows] '{labelText.text}' Previous -> Index: {currentIndex}, Value: {values[currentIndex]}");

        UpdateUI();
        SaveAndApply();
    }

    private void Next()
    {
        // With 3 options index 2 wraps to 0.
        currentIndex = (currentIndex + 1) % values.Count;

        if (showDebugLogs)
            Debug.Log($"[SettingArrows] '{labelText.text}' Next -> Index: {currentIndex}, Value: {values[currentIndex]}");

        UpdateUI();
        SaveAndApply();
    }

    private void UpdateUI()
    {
        if (valueText != null && values != null && currentIndex >= 0 && currentIndex < values.Count)
        {
            valueText.text = values[currentIndex];
        }
    }

    /// <summary>
    /// The callback runs first so the saved file holds the new value.
    /// </summary>
    private void SaveAndApply()
    {
        if (showDebugLogs)
            Debug.Log($"[SettingArrows] Saved '{labelText.text}' = {currentIndex}");

        onValueChanged?.Invoke(currentIndex);

        // Save settings to file
        SaveManager.Instance.WriteSettingsToFile();
    }

    /// <summary>
    /// Get the current selected index.
    /// </summary>
    public int GetCurrentIndex() => currentIndex;

    /// <summary>
    /// Get the current selected value as string.
    /// </summary>
    public string GetCurrentValue()
    {
        // Before Init, or with an index out of range, this returns "Unknown".
        if (values == null || currentIndex < 0 || currentIndex >= values.Count)
            return "Unknown";

        return values[currentIndex];
    }

    private void OnDestroy()
    {
        if (leftButton != null)
            leftButton.onClick.RemoveListener(Previous);

        if (rightButton != null)
            rightButton.onClick.RemoveListener(Next);
    }
}
