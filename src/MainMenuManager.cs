/*
 * Drives the main menu scene. It shows one panel at a time, builds a scrolling list of save slots
 * from SaveManager, lists servers reported to it as discovery results, and starts a host or a
 * client connection through Mirror's NetworkManager. Start wires the hover scaling, fills the save
 * list while the host panel is still active, hides the sub-panels and starts the music event;
 * OnDestroy stops the music and removes the event subscriptions. Every hover effect goes through
 * StartScaleAnimation, which keeps at most one running scale coroutine per transform in a shared
 * dictionary. Authentication rejections and transport errors both end in SetConnectionError, which
 * opens the error panel with a message chosen from the response code.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using TMPro;

public class MainMenuManager : MonoBehaviour
{
    [SerializeField] public GameObject mainMenuPanel;
    /// <summary>
    /// FMOD event that Start creates and starts as an instance, and OnDestroy stops and releases.
    /// </summary>
    [SerializeField] private EventReference eventRef;

    // Boutons du menu principal
    [SerializeField] public Button hostMenu;
    [SerializeField] public GameObject hostPanel;
    [SerializeField] public Button joinMenu;
    [SerializeField] public GameObject joinPanel;
    [SerializeField] public TMP_InputField joinInput;
    [SerializeField] public Button joinDirectConnect;
    [SerializeField] public Button settingsMenu;
    [SerializeField] public GameObject settingsPanel;
    [SerializeField] public Button creditsMenu;
    [SerializeField] public GameObject creditsPanel;
    [SerializeField] public Button leaveMenu;

    // Section boutons du menu Host
    [Header("Host Menu Back Button")]
    [SerializeField] public Button backHostButton;
    [SerializeField] public Image hostPanelArrow;
    [SerializeField] public Image hostPanelUnderligne;

    [Header("Host Menu New Button")]
    [SerializeField] public Button newHostButton;
    [SerializeField] public Image newPanelArrow;
    [SerializeField] public Image newPanelUnderligne;

    [Header("Host Save System")]
    [SerializeField] public GameObject contentSaves;
    [SerializeField] public GameObject prefabSave;
    [SerializeField] public GameObject prefabDelete;
    [SerializeField] public GameObject prefabHost;
    /// <summary>
    /// Next number for new save names and for naming a slot's Delete_ and Host_ children. It rises
    /// by one for every slot made, whether loaded or new, and ClearSavesList sets it back to 1.
    /// </summary>
    private int saveCounter = 1;
    /// <summary>
    /// Maps each save slot object to its delete button object, so OnDeleteSaveClicked can find the
    /// button and destroy it.
    /// </summary>
    private Dictionary<GameObject, GameObject> saveDeletePairs = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Maps each save slot object to its host button object, filled as slots are made.
    /// </summary>
    private Dictionary<GameObject, GameObject> saveHostPairs = new Dictionary<GameObject, GameObject>();

    // Section boutons du menu Join
    [Header("Join Menu Panels")]
    [SerializeField] public GameObject contentServeur;
    [SerializeField] public TextMeshProUGUI searchingText;
    [SerializeField] public Button backJoinButton;
    [SerializeField] public Button refreshJoinButton;

    // Section boutons du menu Settings
    [Header("Settings Menu Panels")]
    [SerializeField] public Button backSettingsButton;

    // Section boutons du menu Credits
    [Header("Credits Menu Panels")]
    [SerializeField] public Button backCreditsButton;

    // Networking
    [Header("Networking")]
    [SerializeField] public GameObject prefabServeur;
    [SerializeField] public GameObject connectionError;
    [SerializeField] public GameObject connectionErrorText;
    [SerializeField] public Button connectionErrorButton;

    /// <summary>
    /// Handle to the running music instance. OnDestroy checks isValid before stopping it.
    /// </summary>
    private FMOD.Studio.EventInstance bgmInstance;

    // Scale variables
    [Header("Scale Settings")]
    [SerializeField] private float scaleAmount = 1.2f;
    /// <summary>
    /// Seconds each scale animation takes. With 0.2 and a scaleAmount of 1.2, a hovered button
    /// reaches 1.2 after about 0.2 seconds of frames.
    /// </summary>
    [SerializeField] private float scaleDuration = 0.2f;
    /// <summary>
    /// Holds the running scale coroutine for each transform, so a new hover event can stop the old
    /// one first. ScaleImage removes its own entry when it finishes.
    /// </summary>
    private Dictionary<Transform, Coroutine> activeScaleCoroutines = new Dictionary<Transform, Coroutine>();

    /// <summary>
    /// Subscribing this early lets a failure during connection reach the error panel. If
    /// Transport.active is unset, no handler is added, and OnDestroy makes the same check before
    /// removing it.
    /// </summary>
    private void Awake()
    {
        if (Transport.active)
        {
            Transport.active.OnClientError += OnNetworkError;
        }
    }

    private void Start()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        // When the last recorded auth response carries a non-default code, the error panel opens
        // at once with that response's message.
        if (LobbyAuthenticator.LastErrorResponse.code != default)
        {
            SetConnectionError(LobbyAuthenticator.LastErrorResponse);
        }
        // Added here and removed in OnDestroy. There the singleton and the authenticator are
        // null-checked before removal.
        LobbyRoomManager.singleton.lobbyAuthenticator.OnClientAuthRejected += OnClientAuthRejected;

        // The arrow and underline images start hidden. SetAllImagesActive switches both pairs
        // together.
        SetImagesActive(hostPanelArrow, hostPanelUnderligne, false);
        SetImagesActive(newPanelArrow, newPanelUnderligne, false);

        AddHoverEvents(hostMenu);
        AddHoverEvents(joinMenu);
        AddHoverEvents(settingsMenu);
        AddHoverEvents(creditsMenu);
        AddHoverEvents(leaveMenu);
        AddHoverEvents(backHostButton);
        AddHoverEvents(newHostButton);
        AddHoverEvents(refreshJoinButton);
        AddHoverEvents(backJoinButton);
        AddHoverEvents(backSettingsButton);
        AddHoverEvents(backCreditsButton);
        AddHoverEvents(connectionErrorButton);
        AddHoverEvents(joinDirectConnect);

        ClearSavesList();
        // One slot per save file, in name order, made before the host panel is hidden so that the
        // slot's texts and buttons are found.
        List<string> saveNames = SaveManager.Instance.GetSaveNames();
        // This is a string sort, so Save_10 is listed before Save_2.
        saveNames.Sort();
        foreach (string saveName in saveNames) CreateNewSave(saveName);

        OffPanel(hostPanel);
        OffPanel(joinPanel);
        OffPanel(settingsPanel);
        OffPanel(creditsPanel);

        ClearServerList();

        // One instance is created per menu load. OnDestroy stops it with fade-out, releases it and
        // clears the handle.
        bgmInstance = RuntimeManager.CreateInstance(eventRef);
        bgmInstance.start();
    }

    private void OnDestroy()
    {
        // isValid skips a handle that was never created or was already cleared.
        if (bgmInstance.isValid())
        {
            bgmInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            bgmInstance.release();
            bgmInstance.clearHandle();
        }

        if (LobbyRoomManager.singleton != null && LobbyRoomManager.singleton.lobbyAuthenticator != null)
        {
            LobbyRoomManager.singleton.lobbyAuthenticator.OnClientAuthRejected -= OnClientAuthRejected;
        }
        if (Transport.active)
            Transport.active.OnClientError -= OnNetworkError;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the removed children still count in
    /// childCount for the rest of this frame.
    /// </summary>
    public void ClearServerList()
    {
        foreach (Transform child in contentServeur.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Only the slot objects and their bookkeeping are reset here; the save files are left alone.
    /// </summary>
    public void ClearSavesList()
    {
        if (contentSaves != null)
        {
            foreach (Transform child in contentSaves.transform)
            {
                Destroy(child.gameObject);
            }
        }
        // The list and counter start empty, and Start adds a slot per save on disk; the delete pairs
        // are cleared along with the objects.
        saveDeletePairs.Clear();
        saveCounter = 1;
    }

    /// <summary>
    /// Makes a new save file and a slot for it.
    /// </summary>
    public void OnNewSaveClicked()
    {
        CreateNewSave();
    }

    // Without a name a new save is made under the first free number; with one, the slot shows that
    // existing save.
    private void CreateNewSave(string saveName = null)
    {
        if (prefabSave == null || prefabDelete == null || contentSaves == null)
        {
            Debug.LogError("Prefab Save, Delete ou Content Saves non assigné!");
            return;
        }

        // The slot's name is its save's ship name and file name.
        if (saveName == null)
        {
            // Example trace: the disk holds Save_1 and Save_3. Start loads both slots and leaves
            // saveCounter at 3. Here Save_3 is taken, so the counter moves to 4 and the new save
            // is named Save_4.
            List<string> taken = SaveManager.Instance.GetSaveNames();
            while (taken.Contains($"Save_{saveCounter}")) saveCounter++;
            saveName = $"Save_{saveCounter}";
            // The save is created and written to file right away, so the new slot is backed by a
            // file under its name.
            SaveManager.Instance.CreateSave(saveName);
            SaveManager.Instance.WriteCurrentSaveToFile();
        }
        GameObject saveInstance = Instantiate(prefabSave, contentSaves.transform);
        // The slot object's name is the save name. OnHostSaveClicked and OnDeleteSaveClicked pass
        // it to SaveManager, so renaming the object would point them at another save.
        saveInstance.name = saveName;

        // The LayoutElement gives each slot a height of 200 and lets it stretch across the width,
        // so a layout on contentSaves can place it.
        LayoutElement layout = saveInstance.GetComponent<LayoutElement>();
        if (layout == null) layout = saveInstance.AddComponent<LayoutElement>();

        layout.preferredHeight = 200f;
        layout.flexibleWidth = 1f;

        // The delete button is a child of the slot, so it is destroyed with it. Its name uses the
        // counter before the increment at the end, so the first slot loaded gets Delete_1 whatever
        // its save is called.
        GameObject deleteInstance = Instantiate(prefabDelete, saveInstance.transform);
        deleteInstance.name = $"Delete_{saveCounter}";

        // Anchors and pivot at top-centre place the button a fixed distance below the slot's top
        // edge, whatever the slot's width.
        RectTransform deleteRect = deleteInstance.GetComponent<RectTransform>();
        deleteRect.anchorMin = new Vector2(0.5f, 1f);
        deleteRect.anchorMax = new Vector2(0.5f, 1f);
        deleteRect.pivot = new Vector2(0.5f, 1f);
        deleteRect.anchoredPosition = new Vector2(0f, -775f);

        saveDeletePairs[saveInstance] = deleteInstance;

        // Texts are filled only when the prefab has a BackSave child, and each text is matched by
        // part of its object name.
        Transform backSaveChild = saveInstance.transform.Find("BackSave");
        if (backSaveChild != null)
        {
            TextMeshProUGUI[] texts = backSaveChild.GetComponentsInChildren<TextMeshProUGUI>();
            foreach (TextMeshProUGUI text in texts)
            {
                if (text.name.Contains("SaveName"))
                {
                    // A save named "Save_3" is shown as "Save 3".
                    text.text = saveInstance.name.Replace('_', ' ');
                }
                else if (text.name.Contains("PlayTimeLeftTextEmpty"))
                {
                    text.text = "Playtime: 0h 0m";
                }
                else if (text.name.Contains("BestiarityLeftTextEmpty"))
                {
                    text.text = "Bestiarity: 0%";
                }
                else if (text.name.Contains("LastSavedLeftTextEmpty"))
                {
                    // Shows the local time at which the slot was built, as day/month/year and
                    // 24-hour time.
                    text.text = $"Last Save: {DateTime.Now:dd/MM/yyyy HH:mm}";
                }
            }
        }

        if (backSaveChild != null)
        {
            AddHoverToBackSave(backSaveChild.gameObject);
        }

        AddHoverToDelete(deleteInstance);

        Button deleteButton = deleteInstance.GetComponentInChildren<Button>();
        if (deleteButton != null)
        {
            // The lambda captures this slot object, so each delete button acts only on its own
            // slot.
            deleteButton.onClick.AddListener(() => OnDeleteSaveClicked(saveInstance));
        }

        GameObject hostInstance = Instantiate(prefabHost, saveInstance.transform);
        hostInstance.name = $"Host_{saveCounter}";

        RectTransform hostRect = hostInstance.GetComponent<RectTransform>();
        hostRect.anchorMin = new Vector2(0.5f, 1f);
        hostRect.anchorMax = new Vector2(0.5f, 1f);
        hostRect.pivot = new Vector2(0.5f, 1f);
        hostRect.anchoredPosition = new Vector2(0f, -650f);

        AddHoverToAction(hostInstance);

        saveHostPairs[saveInstance] = hostInstance;

        Button hostButton = hostInstance.GetComponentInChildren<Button>();
        if (hostButton != null)
        {
            // The lambda captures this slot object, so each host button loads only its own save.
            hostButton.onClick.AddListener(() => OnHostSaveClicked(saveInstance));
        }

        // The counter is incremented after the children are named, so Delete_n and Host_n share
        // the slot's number.
        saveCounter++;
        // Forcing a canvas update and an immediate layout rebuild gives the new slot its size and
        // position in this frame.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentSaves.GetComponent<RectTransform>());

        Debug.Log($"Save créée: {saveInstance.name}");
    }

    /// <summary>
    /// Reads the save named like the slot, then goes through OnHostMenuClicked. The save is
    /// therefore read before StartHost is called.
    /// </summary>
    public void OnHostSaveClicked(GameObject saveInstance)
    {
        if (saveInstance == null)
        {
            return;
        }
        Debug.Log($"Host save : {saveInstance.name}");
        SaveManager.Instance.ReadSaveFromFile(saveInstance.name);
        OnHostMenuClicked();
    }

    /// <summary>
    /// Hovering the host button scales only the button itself, not the whole slot.
    /// </summary>
    private void AddHoverToAction(GameObject actionInstance)
    {
        if (actionInstance == null) return;

        Button actionButton = actionInstance.GetComponentInChildren<Button>();
        if (actionButton == null) return;

        EventTrigger trigger = actionButton.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = actionButton.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((data) => { StartScaleAnimation(actionButton.transform, scaleAmount); });
        trigger.triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((data) => { StartScaleAnimation(actionButton.transform, 1f); });
        trigger.triggers.Add(exitEntry);

        // EventTrigger handles scroll events itself. Without this forwarding, the mouse wheel over
        // the button would not move the list, so the event is passed to the nearest ScrollRect
        // above it.
        EventTrigger.Entry scrollEntry = new EventTrigger.Entry();
        scrollEntry.eventID = EventTriggerType.Scroll;
        scrollEntry.callback.AddListener((data) =>
        {
            ScrollRect scrollRect = actionButton.GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.OnScroll((PointerEventData)data);
            }
        });
        trigger.triggers.Add(scrollEntry);
    }

    /// <summary>
    /// Hovering the BackSave part scales that whole object. Scroll is forwarded the same way as for
    /// the action buttons.
    /// </summary>
    private void AddHoverToBackSave(GameObject backSaveInstance)
    {
        if (backSaveInstance == null) return;

        EventTrigger trigger = backSaveInstance.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = backSaveInstance.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((data) => { StartScaleAnimation(backSaveInstance.transform, scaleAmount); });
        trigger.triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((data) => { StartScaleAnimation(backSaveInstance.transform, 1f); });
        trigger.triggers.Add(exitEntry);

        EventTrigger.Entry scrollEntry = new EventTrigger.Entry();
        scrollEntry.eventID = EventTriggerType.Scroll;
        scrollEntry.callback.AddListener((data) =>
        {
            ScrollRect scrollRect = backSaveInstance.GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.OnScroll((PointerEventData)data);
            }
        });
        trigger.triggers.Add(scrollEntry);

        // Pointer events reach an object only through a Graphic that is a raycast target. A fully
        // transparent Image gives BackSave one without changing how it looks.
        if (backSaveInstance.GetComponent<Image>() == null)
        {
            Image image = backSaveInstance.AddComponent<Image>();
            image.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// Same hover and scroll wiring as AddHoverToAction, applied to the delete button found inside
    /// the delete object.
    /// </summary>
    private void AddHoverToDelete(GameObject deleteInstance)
    {
        if (deleteInstance == null) return;

        Button deleteButton = deleteInstance.GetComponentInChildren<Button>();
        if (deleteButton == null) return;

        EventTrigger trigger = deleteButton.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = deleteButton.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((data) => { StartScaleAnimation(deleteButton.transform, scaleAmount); });
        trigger.triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((data) => { StartScaleAnimation(deleteButton.transform, 1f); });
        trigger.triggers.Add(exitEntry);

        EventTrigger.Entry scrollEntry = new EventTrigger.Entry();
        scrollEntry.eventID = EventTriggerType.Scroll;
        scrollEntry.callback.AddListener((data) =>
        {
            ScrollRect scrollRect = deleteButton.GetComponentInParent<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.OnScroll((PointerEventData)data);
            }
        });
        trigger.triggers.Add(scrollEntry);
    }

    /// <summary>
    /// Drops the scale coroutine entries for the delete and slot objects before destroying them. It
    /// deletes the save file by the slot's name, then destroys the slot along with its children. A
    /// slot with no entry in saveDeletePairs still has its file and object removed.
    /// </summary>
    public void OnDeleteSaveClicked(GameObject saveInstance)
    {
        if (saveInstance == null)
        {
            return;
        }

        if (saveDeletePairs.ContainsKey(saveInstance))
        {
            GameObject deleteInstance = saveDeletePairs[saveInstance];

            if (activeScaleCoroutines.ContainsKey(deleteInstance.transform))
            {
                StopCoroutine(activeScaleCoroutines[deleteInstance.transform]);
                activeScaleCoroutines.Remove(deleteInstance.transform);
            }

            Destroy(deleteInstance);
            saveDeletePairs.Remove(saveInstance);
        }

        if (activeScaleCoroutines.ContainsKey(saveInstance.transform))
        {
            StopCoroutine(activeScaleCoroutines[saveInstance.transform]);
            activeScaleCoroutines.Remove(saveInstance.transform);
        }

        // Destroy takes effect only at the end of the frame, and the file is deleted first anyway,
        // so saveInstance.name is still readable here.
        SaveManager.Instance.DeleteSave(saveInstance.name);
        Destroy(saveInstance);

        Debug.Log("Save supprimée");
    }

    /// <summary>
    /// Public version of AddHoverEvents for an Image. It adds enter and exit scaling only, with no
    /// scroll forwarding.
    /// </summary>
    public void ScaleUI(Image image)
    {
        if (image == null)
        {
            return;
        }

        EventTrigger trigger = image.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = image.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((data) => { StartScaleAnimation(image.transform, scaleAmount); });
        trigger.triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((data) => { StartScaleAnimation(image.transform, 1f); });
        trigger.triggers.Add(exitEntry);
    }

    /// <summary>
    /// Stopping the previous coroutine keeps two lerps from fighting over one transform. Because
    /// ScaleImage starts from the current scale, leaving mid-grow shrinks smoothly from wherever it
    /// got to. Example: 0.1 s into a 0.2 s grow to 1.2 the scale is 1.1, and the exit animation
    /// then runs from 1.1 to 1 over a full 0.2 s.
    /// </summary>
    private void StartScaleAnimation(Transform target, float endScale)
    {
        if (target == null) return;

        if (activeScaleCoroutines.ContainsKey(target) && activeScaleCoroutines[target] != null)
        {
            StopCoroutine(activeScaleCoroutines[target]);
        }

        Coroutine coroutine = StartCoroutine(ScaleImage(target, endScale, scaleDuration));
        activeScaleCoroutines[target] = coroutine;
    }

    /// <summary>
    /// Runs one step per frame and sets a uniform x, y and z scale, whatever the starting scale was
    /// on each axis.
    /// </summary>
    private System.Collections.IEnumerator ScaleImage(Transform target, float endScale, float duration)
    {
        Vector3 startScale = target.localScale;
        Vector3 targetScale = new Vector3(endScale, endScale, endScale);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // SmoothStep eases the start and end of the motion. At a quarter of the time, t of
            // 0.25 becomes 0.15625, so a grow from 1 to 1.2 stands at 1.03125.
            t = Mathf.SmoothStep(0f, 1f, t);
            target.localScale = Vector3.Lerp(startScale, targetScale, t);
            yield return null;
        }

        // With a duration of zero or less the loop never runs, and this line alone sets the final
        // scale.
        target.localScale = targetScale;

        // Only a coroutine that runs to completion gets here. A stopped one leaves its entry to be
        // overwritten by the coroutine that replaced it.
        if (activeScaleCoroutines.ContainsKey(target))
        {
            activeScaleCoroutines.Remove(target);
        }
    }

    /// <summary>
    /// Shows or hides both arrow and underline pairs. OnBackClicked uses it to hide them.
    /// </summary>
    public void SetAllImagesActive(bool active)
    {
        SetImagesActive(hostPanelArrow, hostPanelUnderligne, active);
        SetImagesActive(newPanelArrow, newPanelUnderligne, active);
    }

    /// <summary>
    /// Enter and exit scaling for the menu buttons wired in Start, with no scroll forwarding.
    /// </summary>
    private void AddHoverEvents(Button button)
    {
        if (button == null) return;

        EventTrigger trigger = button.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = button.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry enterEntry = new EventTrigger.Entry();
        enterEntry.eventID = EventTriggerType.PointerEnter;
        enterEntry.callback.AddListener((data) => { StartScaleAnimation(button.transform, scaleAmount); });
        trigger.triggers.Add(enterEntry);

        EventTrigger.Entry exitEntry = new EventTrigger.Entry();
        exitEntry.eventID = EventTriggerType.PointerExit;
        exitEntry.callback.AddListener((data) => { StartScaleAnimation(button.transform, 1f); });
        trigger.triggers.Add(exitEntry);
    }

    /// <summary>
    /// A null image is skipped, so either image of a pair may be left unassigned.
    /// </summary>
    private void SetImagesActive(Image arrow, Image underligne, bool active)
    {
        if (arrow != null) arrow.enabled = active;
        if (underligne != null) underligne.enabled = active;
    }

    /// <summary>
    /// Every running scale coroutine is stopped before scales are set, otherwise one could keep
    /// resizing after the reset. Only the listed buttons and the direct children of contentSaves
    /// return to scale 1.
    /// </summary>
    private void ResetAllScales()
    {
        foreach (var coroutine in activeScaleCoroutines)
        {
            if (coroutine.Value != null)
            {
                StopCoroutine(coroutine.Value);
            }
        }
        activeScaleCoroutines.Clear();

        ResetTransformScale(hostMenu.transform);
        ResetTransformScale(joinMenu.transform);
        ResetTransformScale(settingsMenu.transform);
        ResetTransformScale(creditsMenu.transform);
        ResetTransformScale(leaveMenu.transform);
        ResetTransformScale(backHostButton.transform);
        ResetTransformScale(newHostButton.transform);
        ResetTransformScale(refreshJoinButton.transform);
        ResetTransformScale(backJoinButton.transform);

        if (contentSaves != null)
        {
            foreach (Transform child in contentSaves.transform)
            {
                ResetTransformScale(child);
            }
        }
    }

    private void ResetTransformScale(Transform t)
    {
        if (t != null)
        {
            t.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Empties the list and shows the searching text, then starts discovery again. Only
    /// OnServerDiscovered puts servers back into the list.
    /// </summary>
    public void OnRefreshClicked()
    {
        Debug.Log("Refreshing server list");
        ClearServerList();
        if (searchingText != null)
        {
            searchingText.gameObject.SetActive(true);
        }

        LobbyDiscovery discovery = FindFirstObjectByType<LobbyDiscovery>();
        discovery.StartDiscovery();
    }

    /// <summary>
    /// Hides every sub-panel and the error panel, clears the hover state and server list, shows the
    /// main panel and stops discovery.
    /// </summary>
    public void OnBackClicked()
    {
        OffPanel(hostPanel);
        OffPanel(joinPanel);
        OffPanel(settingsPanel);
        OffPanel(creditsPanel);
        OffPanel(connectionError);

        SetAllImagesActive(false);
        ClearServerList();
        ResetAllScales();
        OnPanel(mainMenuPanel);

        LobbyDiscovery discovery = FindFirstObjectByType<LobbyDiscovery>();
        discovery.StopDiscovery();
    }

    public void OnPanel(GameObject panel)
    {
        panel.SetActive(true);
    }

    public void OffPanel(GameObject panel)
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// The auth data carries the player name from settings and is set before StartHost.
    /// AdvertiseServer is called only after the host has been started.
    /// </summary>
    public void OnHostMenuClicked()
    {
        NetworkManager manager = NetworkManager.singleton;
        manager.GetComponent<LobbyAuthenticator>().authData = new LobbyAuthenticator.PlayerAuthData(SaveManager.Settings.playerName);
        NetworkManager.singleton.StartHost();
        manager.GetComponent<LobbyDiscovery>().AdvertiseServer();
    }

    public void OnJoinMenuClicked()
    {
        OnPanel(joinPanel);
        OffPanel(mainMenuPanel);

        LobbyDiscovery discovery = FindFirstObjectByType<LobbyDiscovery>();
        discovery.StartDiscovery();
    }

    public void OnDirectConnectClicked()
    {
        if (string.IsNullOrEmpty(joinInput.text))
            return;

        // The auth data is set and discovery stopped before the address is checked, so both happen
        // even when the address turns out invalid.
        NetworkManager manager = NetworkManager.singleton;
        manager.GetComponent<LobbyAuthenticator>().authData = new LobbyAuthenticator.PlayerAuthData(SaveManager.Settings.playerName);
        manager.GetComponent<LobbyDiscovery>().StopDiscovery();

        // An address with a port of its own or with characters no host has is shown as an error.
        if (!Uri.TryCreate($"kcp://{joinInput.text}:27540", UriKind.Absolute, out Uri uri))
        {
            // An invalid address goes through the transport error path, so the panel reads
            // "Connection failed: Invalid address: " followed by the typed text.
            OnNetworkError(TransportError.DnsResolve, $"Invalid address: {joinInput.text}");
            return;
        }

        Debug.Log($"Connecting to {uri}");

        NetworkManager.singleton.StartClient(uri);
    }

    public void OnSettingsMenuClicked()
    {
        OnPanel(settingsPanel);
        OffPanel(mainMenuPanel);
    }

    public void OnCreditsMenuClicked()
    {
        OnPanel(creditsPanel);
        OffPanel(mainMenuPanel);
    }

    public void OnLeaveMenuClicked()
    {
        Application.Quit();
    }

    /// <summary>
    /// Servers are matched by URI string, so a repeated response updates the existing entry instead
    /// of adding a duplicate. A new URI gets a new ServeurItem.
    /// </summary>
    public void OnServerDiscovered(DiscoveryResponse response)
    {
        foreach (Transform child in contentServeur.transform)
        {
            ServeurItem item = child.GetComponent<ServeurItem>();
            if (item != null)
            {
                Uri uri = item.GetServerInfo().uri;
                if (uri.ToString().Equals(response.uri.ToString()))
                {
                    item.GetComponent<ServeurItem>().SetServeurInfo(response);
                    return;
                }
            }
        }

        GameObject serverInstance = Instantiate(prefabServeur, contentServeur.transform);
        ServeurItem serverItem = serverInstance.GetComponent<ServeurItem>();
        serverItem.SetServeurInfo(response);

        if (searchingText != null)
        {
            // Right after the new item is made, childCount is at least 1, so this hides the
            // searching text.
            searchingText.gameObject.SetActive(contentServeur.transform.childCount == 0);
        }
    }

    /// <summary>
    /// Removes the entry whose URI matches the timed-out response. A response matching no entry
    /// changes nothing.
    /// </summary>
    public void OnServerTimeout(DiscoveryResponse response)
    {
        foreach (Transform child in contentServeur.transform)
        {
            ServeurItem item = child.GetComponent<ServeurItem>();
            if (item != null)
            {
                Uri uri = item.GetServerInfo().uri;
                if (uri.ToString().Equals(response.uri.ToString()))
                {
                    Destroy(child.gameObject);
                    if (searchingText != null)
                    {
                        // Destroy is deferred, so the removed child is still counted. A count of 1
                        // means it was the last server, and the searching text is shown again.
                        searchingText.gameObject.SetActive(contentServeur.transform.childCount <= 1);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Opens the error panel if it is assigned and writes a message for the response code into its
    /// text.
    /// </summary>
    private void SetConnectionError(LobbyAuthenticator.AuthResponseMessage message)
    {
        if (connectionError != null)
        {
            connectionError.SetActive(true);
        }

        // Codes with no case here, including GENERIC from OnNetworkError, fall to the default and
        // show the response's own message.
        string errorMessage = message.code switch
        {
            LobbyAuthenticator.AuthCodes.WRONG_VERSION => "Incompatible game version.\nMake sure you have the same game version as the host.",
            LobbyAuthenticator.AuthCodes.NAME_EMPTY => "Your username cannot be empty.\nPlease set your username and try again.",
            LobbyAuthenticator.AuthCodes.NAME_TOO_LONG => "Your username is too long.\nIt must be at most 16 characters.",
            LobbyAuthenticator.AuthCodes.NAME_NOT_ALNUM => "Your username can only have regular letters and numbers.",
            LobbyAuthenticator.AuthCodes.NAME_TAKEN => "Your username is already being used in that lobby.\nChoose another one and try again.",
            LobbyAuthenticator.AuthCodes.HOST_KICKED => "You've been kicked by the host.\nYou might want to leave them alone now :/",
            _ => $"Connection failed: {message.message}"
        };

        if (connectionErrorText != null)
        {
            connectionErrorText.GetComponent<TextMeshProUGUI>().text = errorMessage;
        }
    }

    private void OnClientAuthRejected(LobbyAuthenticator.AuthResponseMessage message)
    {
        SetConnectionError(message);
    }

    /// <summary>
    /// A transport error becomes a GENERIC auth response so it shares the error panel. Only msg is
    /// shown; the TransportError value is not.
    /// </summary>
    private void OnNetworkError(TransportError error, string msg)
    {
        SetConnectionError(new LobbyAuthenticator.AuthResponseMessage() { code = LobbyAuthenticator.AuthCodes.GENERIC, message = msg });
    }
}
