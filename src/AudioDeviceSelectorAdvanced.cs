using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using FMODUnity;

/// <summary>
/// Sélecteur de périphériques audio avec système de flèches gauche/droite
/// </summary>
public class AudioDeviceSelectorAdvanced : MonoBehaviour
{
    /// <summary>
    /// Cycles FMOD output or input drivers with arrows or keys, and saves the choice as guid and
    /// name.
    /// </summary>
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI deviceNameText;
    [SerializeField] private UnityEngine.UI.Button leftArrowButton;
    [SerializeField] private UnityEngine.UI.Button rightArrowButton;

    [Header("Settings")]
    [SerializeField] private bool isOutputDevice = true;
    // Liste des appareils
    private List<FMODDriver> availableDevices = new List<FMODDriver>();
    private int currentDeviceIndex = 0;

    void Start()
    {
        // Rafraichir la liste des appareils
        RefreshDeviceList();

        //Load saved device if any
        LoadSavedDevice();

        // Setup buttons
        SetupButtons();

        // Met a jour le display
        UpdateDisplay();
    }
    void Update()
    {
        // Polls the keyboard every frame, so each selector in the scene reacts to the same arrow
        // keys.
        HandleKeyboardInput();
    }

    /// <summary>
    /// Gestion des entrées clavier
    /// </summary>
    private void HandleKeyboardInput()
    {
        // Flèche gauche pour périphérique précédent
        if (Keyboard.current.leftArrowKey.wasPressedThisFrame)
        {
            // Only one of the three keys is handled per frame, in the order left, right, F5.
            SelectPreviousDevice();
        }
        // Flèche droite pour périphérique suivant
        else if (Keyboard.current.rightArrowKey.wasPressedThisFrame)
        {
            SelectNextDevice();
        }
        // F5 pour rafraichir la liste
        else if (Keyboard.current.f5Key.wasPressedThisFrame)
        {
            // The saved device is looked up again in the new list ("Default" when it is gone) and
            // shown.
            RefreshDeviceList();
            LoadSavedDevice();
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Setup des boutons pour les flèches gauche/droite 
    /// </summary>
    private void SetupButtons()
    {
        if (leftArrowButton != null)
        {
            leftArrowButton.onClick.AddListener(SelectPreviousDevice);
        }

        if (rightArrowButton != null)
        {
            rightArrowButton.onClick.AddListener(SelectNextDevice);
        }
    }

    /// <summary>
    /// Rafraichir la liste des appareils disponibles
    /// </summary>
    private void RefreshDeviceList()
    {
        // The list is replaced by a new one, so references handed out earlier keep the old
        // entries.
        availableDevices.Clear();
        // get the list of output device and input device
        availableDevices = isOutputDevice ? FMODUtils.GetOutputDrivers() : FMODUtils.GetInputDrivers();
    }


    /// <summary>
    /// Sélectionner l'appareil précédent
    /// </summary>
    public void SelectPreviousDevice()
    {
        // With one device or none, nothing is changed or saved.
        if (availableDevices.Count <= 1) return;

        currentDeviceIndex--;
        if (currentDeviceIndex < 0)
        {
            currentDeviceIndex = availableDevices.Count - 1;
        }

        // Order is display, then save, then apply to FMOD.
        UpdateDisplay();
        SaveCurrentDevice();
        ApplyDevice();
    }

    /// <summary>
    /// Sélectionner l'appareil suivant
    /// </summary>
    public void SelectNextDevice()
    {
        if (availableDevices.Count <= 1) return;

        currentDeviceIndex++;
        if (currentDeviceIndex >= availableDevices.Count)
        {
            currentDeviceIndex = 0;
        }

        UpdateDisplay();
        SaveCurrentDevice();
        ApplyDevice();
    }

    /// <summary>
    /// Met à jour l'affichage du nom du périphérique
    /// </summary>
    private void UpdateDisplay()
    {
        // With no devices the label keeps its old text.
        if (deviceNameText != null && availableDevices.Count > 0)
        {
            deviceNameText.text = availableDevices[currentDeviceIndex].name;
        }

        // Active/désactive les boutons selon le nombre de périphériques
        UpdateButtonStates();
    }

    /// <summary>
    /// Active/désactive les boutons selon la disponibilité
    /// </summary>
    private void UpdateButtonStates()
    {
        // Arrows are disabled when there is nothing to cycle to.
        bool hasMultipleDevices = availableDevices.Count > 1;

        if (leftArrowButton != null)
        {
            leftArrowButton.interactable = hasMultipleDevices;
        }

        if (rightArrowButton != null)
        {
            rightArrowButton.interactable = hasMultipleDevices;
        }
    }

    /// <summary>
    /// Sauvegarde le périphérique actuel dans les paramètres
    /// </summary>
    private void SaveCurrentDevice()
    {
        // Stored as guid and name so the device can be found again after driver order changes.
        if (availableDevices.Count > 0)
        {
            var device = availableDevices[currentDeviceIndex];
            var driverEntry = new SaveManager.DriverEntry(device.guid, device.name);

            if (isOutputDevice)
                SaveManager.Settings.outputDriver = driverEntry;
            else
                SaveManager.Settings.inputDriver = driverEntry;

            // Sauvegarde les paramètres dans le fichier
            SaveManager.Instance.WriteSettingsToFile();
        }
    }

    /// <summary>
    /// Charge un périphérique sauvegardé
    /// </summary>
    private void LoadSavedDevice()
    {
        var savedDriver = isOutputDevice ? SaveManager.Settings.outputDriver : SaveManager.Settings.inputDriver;

        // A missing entry or an empty guid means no device was chosen, so the first driver is
        // used.
        if (savedDriver == null || savedDriver.guid == System.Guid.Empty)
        {
            // No driver saved, defaulting to first one
            currentDeviceIndex = 0;
            // This indexing throws when the driver list is empty.
            Debug.Log("Loaded default device: " + availableDevices[currentDeviceIndex].name);
            return;
        }

        // Matches by guid, not by position, since driver ids can shift between runs.
        var savedDevice = availableDevices.FirstOrDefault(x => x.guid == savedDriver.guid);
        if (savedDevice != null)
        {
            currentDeviceIndex = availableDevices.IndexOf(savedDevice);
            Debug.Log("Loaded device by Guid: " + availableDevices[currentDeviceIndex].name);
            return;
        }

        // When the saved guid is not found, the first driver ("Default") is used.
        currentDeviceIndex = 0;
        Debug.LogWarning("Failed to load saved device.");
        return;
    }

    /// <summary>
    /// Applique le périphérique sélectionné au système FMOD
    /// </summary>
    private void ApplyDevice()
    {
        // Only output drivers are applied to FMOD; input choices are only saved.
        Debug.Log($"Applying device: {availableDevices[currentDeviceIndex].name} (Output: {isOutputDevice})");

        if (isOutputDevice)
            RuntimeManager.CoreSystem.setDriver(availableDevices[currentDeviceIndex].id); // This will select the output device in FMOD
    }

    /// <summary>
    /// Obtient le périphérique actuellement sélectionné
    /// </summary>
    public FMODDriver GetCurrentDevice()
    {
        if (availableDevices.Count > 0)
        {
            return availableDevices[currentDeviceIndex];
        }
        return null;
    }

    /// <summary>
    /// Obtient le nombre de périphériques disponibles
    /// </summary>
    public int GetDeviceCount()
    {
        return availableDevices.Count;
    }

    /// <summary>
    /// Obtient la liste complète des périphériques
    /// </summary>
    public List<FMODDriver> GetAllDevices()
    {
        // Returns a copy, so callers cannot change the internal list.
        return new List<FMODDriver>(availableDevices);
    }

    private void OnDestroy()
    {
        // Cleanup listeners
        if (leftArrowButton != null)
            leftArrowButton.onClick.RemoveListener(SelectPreviousDevice);

        if (rightArrowButton != null)
            rightArrowButton.onClick.RemoveListener(SelectNextDevice);
    }


}
