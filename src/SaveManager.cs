/*
 * Holds the game settings and the loaded save in a singleton that is created on first access and
 * kept across scene loads. Settings are stored as indented JSON in Settings.json under
 * Application.persistentDataPath, and each save as Saves/<name>.json. The static Settings and
 * CurrentSave accessors go through Instance, so the first access picks a random player name and
 * then loads settings from disk. A readable settings file replaces that name. Saves are made in
 * memory with CreateSave or loaded with ReadSaveFromFile, and they reach disk only through
 * WriteCurrentSaveToFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    [Serializable]
    public class SettingsEntry
    {
        public string playerName = "Player";
        public int fps = 60;
        public bool vSync = true;
        public int windowWidth = -1;
        public int windowHeight = -1;
        public int displayMode = -1;
        public int antiAliasingSamples = 2;
        public int textureQuality = 4;
        public int shadowQuality = 2;
        public bool anisotropicFiltering = true;
        public float volumeMaster = 1.0f;
        public float volumeMusic = 0.8f;
        public float volumeAmbience = 0.8f;
        public float volumeEffects = 0.8f;
        public float volumeVoice = 0.8f;
        public bool pushToTalk = true;
        /// <summary>
        /// The empty GUID with the name "Default" matches the Default entry that FMODUtils puts
        /// first in its driver lists.
        /// </summary>
        public DriverEntry outputDriver = DriverEntry.CreateDefault();
        public DriverEntry inputDriver = DriverEntry.CreateDefault();
        public string bindingsJson = string.Empty;
    }

    [Serializable]
    public class DriverEntry
    {
        public Guid guid;
        public string name;

        public DriverEntry(Guid guid, string name)
        {
            this.guid = guid;
            this.name = name;
        }

        public static DriverEntry CreateDefault()
        {
            return new DriverEntry(Guid.Empty, "Default");
        }
    }

    [Serializable]
    public class SaveEntry
    {
        public string shipName;
        public long playTime;
        /// <summary>
        /// Unix time in milliseconds, set when the save is created and refreshed on every write.
        /// </summary>
        public long lastSaveTimestamp;
        public int money;
    }

    private static SaveManager instance = null;
    public static SaveManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject managerObject = new("SaveManager");
                instance = managerObject.AddComponent<SaveManager>();
                DontDestroyOnLoad(managerObject);

                // Random.Range with int arguments excludes the upper bound, so the index runs from
                // 0 to Count-1, which is 0 to 7 for the eight names.
                instance.settings.playerName = RANDOM_PLAYER_NAMES[UnityEngine.Random.Range(0, RANDOM_PLAYER_NAMES.Count)];
                instance.settingsPath = Path.Combine(Application.persistentDataPath, "Settings.json");
                instance.baseSavePath = Path.Combine(Application.persistentDataPath, "Saves");
                // Both paths must be set before this call, because reading depends on
                // settingsPath.
                instance.ReadSettingsFromFile();
            }

            return instance;
        }
    }

    private SettingsEntry settings = new SettingsEntry();
    private SaveEntry currentSave = null;

    public static SettingsEntry Settings
    {
        get { return Instance.settings; }
    }
    public static SaveEntry CurrentSave
    {
        get { return Instance.currentSave; }
    }

    public static readonly List<string> RANDOM_PLAYER_NAMES = new List<string>() { "Quillon", "TheNewcomer", "Ravelo", "Tomasz", "Evander", "Osric", "Marlowe", "Kestrel" };

    private string settingsPath;
    private string baseSavePath;
    /// <summary>
    /// This flag gates only the informational logs and the missing-file warning, and errors are
    /// logged regardless.
    /// </summary>
    private readonly bool PRINT_LOGS = true;

    public void WriteSettingsToFile()
    {
        try
        {
            // Any failure is logged and swallowed, and the in-memory settings stay as they are.
            File.WriteAllText(settingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));

            if (PRINT_LOGS)
                Debug.Log("Wrote Settings.");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to write settings to file: {e.Message}");
        }
    }

    private void ReadSettingsFromFile()
    {
        // Without a file, the in-memory defaults and the random name are kept.
        if (!File.Exists(settingsPath))
        {
            if (PRINT_LOGS)
                Debug.LogWarning($"No settings file to read.");

            return;
        }

        // A malformed or truncated file is read as JSON null is.
        try { settings = JsonConvert.DeserializeObject<SettingsEntry>(File.ReadAllText(settingsPath)); }
        catch (JsonException) { settings = null; }
        if (settings == null)
        {
            Debug.LogError($"Failed to read settings from file.");
            // Falling back to defaults makes playerName "Player", not the random name picked
            // earlier.
            settings = new SettingsEntry();
        }
    }

    /// <summary>
    /// Only replaces currentSave in memory, with playTime and money at zero. A file of the same
    /// name is overwritten on the next WriteCurrentSaveToFile.
    /// </summary>
    public void CreateSave(string fileName)
    {
        SaveEntry saveEntry = new SaveEntry();

        saveEntry.shipName = fileName;
        saveEntry.lastSaveTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        currentSave = saveEntry;

        if (PRINT_LOGS)
            Debug.Log($"Created new save '{fileName}'");
    }

    public void DeleteSave(string fileName)
    {
        string fullPath = Path.Combine(baseSavePath, $"{fileName}.json");
        if (!File.Exists(fullPath))
        {
            Debug.LogError($"Failed to delete non existing save '{fileName}'.");
            return;
        }

        // The current save is cleared before the delete is attempted, so it stays cleared even if
        // File.Delete throws.
        if (currentSave?.shipName == fileName)
        {
            currentSave = null;
        }

        try
        {
            File.Delete(fullPath);
        }
        catch (IOException e)
        {
            Debug.LogError($"Failed to delete save '{fileName}': {e.Message}");
            return;
        }

        if (PRINT_LOGS)
            Debug.Log($"Deleted save '{fileName}'");
    }

    public void WriteCurrentSaveToFile()
    {
        try
        {
            // The timestamp changes in memory before the write, so it is updated even if writing
            // fails. A null currentSave throws here, and the catch below logs it with an empty
            // name.
            currentSave.lastSaveTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(baseSavePath);
            File.WriteAllText(Path.Combine(baseSavePath, $"{currentSave.shipName}.json"), JsonConvert.SerializeObject(currentSave, Formatting.Indented));

            if (PRINT_LOGS)
                Debug.Log($"Wrote save '{currentSave.shipName}'.");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to write save '{currentSave?.shipName}': {e.Message}");
        }
    }

    /// <summary>
    /// Passing setAsCurrent false reads a save without replacing the current one. On a missing or
    /// unreadable file the method returns null and leaves currentSave unchanged.
    /// </summary>
    public SaveEntry ReadSaveFromFile(string fileName, bool setAsCurrent = true)
    {
        string fullPath = Path.Combine(baseSavePath, $"{fileName}.json");
        if (!File.Exists(fullPath))
        {
            Debug.LogError($"Tried to read from save '{fileName}' that does not exist.");
            return null;
        }

        SaveEntry save;
        try { save = JsonConvert.DeserializeObject<SaveEntry>(File.ReadAllText(fullPath)); }
        catch (JsonException) { save = null; }
        if (save == null)
        {
            Debug.LogError($"Failed to read from save '{fileName}'.");
            return null;
        }

        if (setAsCurrent)
        {
            currentSave = save;
        }

        return save;
    }

    public List<string> GetSaveNames()
    {
        List<string> saveNames = new();
        if (!Directory.Exists(baseSavePath))
        {
            return saveNames;
        }

        DirectoryInfo info = new DirectoryInfo(baseSavePath);
        FileInfo[] fileInfo = info.GetFiles();
        foreach (FileInfo file in fileInfo)
        {
            if ((file.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
            {
                string suffix = ".json";
                // The comparison is ordinal and case-sensitive, so "Ship.json" is listed as "Ship"
                // but "Ship.JSON" is not listed.
                if (file.Extension.Equals(suffix))
                    saveNames.Add(file.Name.Substring(0, file.Name.Length - suffix.Length));
            }
        }

        return saveNames;
    }
}
