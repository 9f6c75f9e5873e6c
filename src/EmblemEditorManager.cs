/*
 * Edits an emblem made of stacked layers. Each layer is a UI Image under the preview rect, paired
 * with an entry in a list panel and kept in a list whose order sets their sibling order, so later
 * layers draw on top. RGBA sliders build the current color, which is pushed to the selected layer.
 * Shape and letter indices set that layer's sprite. Adding, deleting, moving and loading layers
 * each finish with SyncLayerOrder. Saving writes a PNG and JSON pair with a shared timestamp under
 * persistentDataPath/Emblems, and loading rebuilds the layers from the JSON by matching sprite
 * names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class EmblemEditorManager : MonoBehaviour
{
    [Header("UI References")]
    public TMP_InputField descriptionInput;
    public RectTransform emblemPreview;
    public Transform layersContainer;
    public Transform shapesContainer;
    public Transform lettersContainer;

    [Header("Color Picker")]
    public Slider redSlider;
    public Slider greenSlider;
    public Slider blueSlider;
    public Slider alphaSlider;
    public Image colorPreview;
    public TMP_Text colorHexText;

    [Header("Prefabs")]
    public GameObject layerItemPrefab;
    public GameObject emblemElementPrefab;

    [Header("Shape and Letter Sprites")]
    public Sprite[] shapeSprites;
    public Sprite[] letterSprites;

    /// <summary>
    /// Holds the layers back to front: index 0 is the first sibling under the preview, so the last
    /// entry renders on top.
    /// </summary>
    private List<EmblemLayer> layers = new List<EmblemLayer>();
    /// <summary>
    /// This is the target of color and sprite edits. SelectLayer sets it, and DeleteLayer reassigns
    /// it when the selected layer is removed.
    /// </summary>
    private EmblemLayer selectedLayer;
    private Color currentColor = Color.white;

    /// <summary>
    /// The listeners are added before the sliders are set to 1, so each assignment that changes a
    /// value already runs UpdateColor while no layer is selected. The first layer then takes the
    /// resulting white.
    /// </summary>
    void Start()
    {
        // Configurer les sliders de couleur
        redSlider.onValueChanged.AddListener(delegate { UpdateColor(); });
        greenSlider.onValueChanged.AddListener(delegate { UpdateColor(); });
        blueSlider.onValueChanged.AddListener(delegate { UpdateColor(); });
        alphaSlider.onValueChanged.AddListener(delegate { UpdateColor(); });

        // Initialiser les valeurs
        redSlider.value = 1f;
        greenSlider.value = 1f;
        blueSlider.value = 1f;
        alphaSlider.value = 1f;
        UpdateColor();

        // Créer le premier calque par défaut
        AddNewLayer();
    }

    /// <summary>
    /// Rebuilds the color from the four sliders, shows it and writes it into the selected layer.
    /// The hex label uses RGB only, so alpha never changes it; for example, (1, 0.5, 0, 0.5) shows
    /// #FF8000.
    /// </summary>
    void UpdateColor()
    {
        currentColor = new Color(redSlider.value, greenSlider.value, blueSlider.value, alphaSlider.value);
        colorPreview.color = currentColor;

        string hex = ColorUtility.ToHtmlStringRGB(currentColor);
        colorHexText.text = "#" + hex;

        // Appliquer la couleur au calque sélectionné
        if (selectedLayer != null)
        {
            selectedLayer.SetColor(currentColor);
        }
    }

    /// <summary>
    /// Builds a 100x100 Image centered on the preview, makes a click on it select the layer, then
    /// registers it, lists it and selects it. The GameObject name uses the count before adding, so
    /// the first layer is Layer_0, while its list label, set after layers.Add, reads Layer 1.
    /// </summary>
    public void AddNewLayer()
    {
        GameObject newLayerGO = new GameObject("Layer_" + layers.Count);
        newLayerGO.transform.SetParent(emblemPreview, false);
        // On the UI layer, the one the PNG capture camera renders.
        newLayerGO.layer = LayerMask.NameToLayer("UI");

        Image img = newLayerGO.AddComponent<Image>();
        img.color = currentColor;
        img.raycastTarget = true; // IMPORTANT pour le clic

        RectTransform rt = newLayerGO.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(100, 100);
        rt.anchoredPosition = Vector2.zero;

        // Ajouter le script pour gérer le clic
        EmblemElement element = newLayerGO.AddComponent<EmblemElement>();

        EmblemLayer newLayer = new EmblemLayer(newLayerGO, img);

        // Lambda capturant correctement le calque
        element.onElementClicked += () => SelectLayer(newLayer);

        layers.Add(newLayer);
        CreateLayerUI(newLayer);
        // SelectLayer reads this layer's color back into the sliders; here that color equals
        // currentColor.
        SelectLayer(newLayer);
        SyncLayerOrder();

        Debug.Log("Nouveau calque créé : " + newLayerGO.name);
    }

    /// <summary>
    /// Instantiates a list entry for the layer and wires it up. The root button selects the layer,
    /// an optional DeleteButton child deletes it, and an optional Icon child mirrors its color and
    /// sprite. A LayerDragHandler receives the layer and this manager. The layer must already be in
    /// layers, because the label uses layers.Count.
    /// </summary>
    private void CreateLayerUI(EmblemLayer layer)
    {
        GameObject uiItem = Instantiate(layerItemPrefab, layersContainer);

        TMP_Text label = uiItem.GetComponentInChildren<TMP_Text>();
        if (label != null)
        {
            label.text = "Layer " + layers.Count;
        }

        EmblemLayer capturedLayer = layer;

        // Configurer le bouton principal
        Button mainButton = uiItem.GetComponent<Button>();
        if (mainButton == null)
        {
            mainButton = uiItem.AddComponent<Button>();
        }

        // S'assurer que le bouton a un visuel
        Image bgImage = uiItem.GetComponent<Image>();
        // Uses the same gray and blue that SelectLayer paints, so the button tint and the
        // selection highlight match.
        if (bgImage != null)
        {
            mainButton.targetGraphic = bgImage;
            mainButton.transition = Selectable.Transition.ColorTint;

            ColorBlock colors = mainButton.colors;
            colors.normalColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            colors.highlightedColor = new Color(0.3f, 0.3f, 0.3f, 1f);
            colors.pressedColor = new Color(0.3f, 0.5f, 0.8f, 1f);
            colors.selectedColor = new Color(0.3f, 0.5f, 0.8f, 1f);
            mainButton.colors = colors;
        }

        mainButton.onClick.AddListener(() => SelectLayer(capturedLayer));

        // Find looks up a direct child by name; if that child is missing, deleteBtn stays null and
        // the entry has no delete action.
        Button deleteBtn = uiItem.transform.Find("DeleteButton")?.GetComponent<Button>();
        if (deleteBtn != null)
        {
            deleteBtn.onClick.AddListener(() => DeleteLayer(capturedLayer));
        }

        Image previewIcon = uiItem.transform.Find("Icon")?.GetComponent<Image>();
        if (previewIcon != null)
        {
            previewIcon.color = layer.image.color;

            if (layer.image.sprite != null)
            {
                previewIcon.sprite = layer.image.sprite;
                previewIcon.preserveAspect = true;
            }
            else
            {
                previewIcon.sprite = null;
            }

            // Stored so that SetColor and SetSprite on the layer keep this icon in sync.
            layer.uiPreviewImage = previewIcon;
        }

        LayerDragHandler dragHandler = uiItem.AddComponent<LayerDragHandler>();
        dragHandler.layer = layer;
        dragHandler.manager = this;

        // Lets SelectLayer, DeleteLayer and MoveLayer reach this entry.
        layer.uiElement = uiItem;
    }

    /// <summary>
    /// Makes the layer the edit target, paints every list entry blue if selected or gray otherwise,
    /// toggles each element's selected state, then loads the layer's color into the sliders.
    /// </summary>
    private void SelectLayer(EmblemLayer layer)
    {
        if (layer == null)
        {
            Debug.LogWarning("Tentative de sélection d'un calque null!");
            return;
        }

        selectedLayer = layer;

        Debug.Log("Calque sélectionné : " + layer.gameObject.name);

        // Mettre à jour visuellement la sélection
        foreach (var l in layers)
        {
            if (l.uiElement != null)
            {
                Image uiImg = l.uiElement.GetComponent<Image>();
                if (uiImg != null)
                {
                    uiImg.color = (l == selectedLayer) ?
                        new Color(0.3f, 0.5f, 0.8f, 1f) : new Color(0.2f, 0.2f, 0.2f, 1f);
                }
            }

            EmblemElement element = l.gameObject.GetComponent<EmblemElement>();
            if (element != null)
            {
                element.SetSelected(l == selectedLayer);
            }
        }

        Color layerColor = layer.image.color;
        // SetValueWithoutNotify avoids four listener calls, each of which would apply a
        // half-updated color to the layer. A single UpdateColor runs afterwards instead.
        redSlider.SetValueWithoutNotify(layerColor.r);
        greenSlider.SetValueWithoutNotify(layerColor.g);
        blueSlider.SetValueWithoutNotify(layerColor.b);
        alphaSlider.SetValueWithoutNotify(layerColor.a);

        UpdateColor();
    }

    /// <summary>
    /// Refuses to remove the last layer, so the list stays non-empty once Start has run. If the
    /// removed layer was selected, the new last layer, which is the topmost one, becomes selected.
    /// </summary>
    private void DeleteLayer(EmblemLayer layer)
    {
        if (layers.Count <= 1)
        {
            Debug.LogWarning("Impossible de supprimer le dernier calque!");
            return;
        }

        layers.Remove(layer);
        // Destroy takes effect at the end of the frame, but the layer is already out of the list,
        // so SelectLayer and SyncLayerOrder no longer touch it.
        Destroy(layer.gameObject);
        Destroy(layer.uiElement);

        if (selectedLayer == layer)
        {
            selectedLayer = layers[layers.Count - 1];
            SelectLayer(selectedLayer);
        }

        SyncLayerOrder();
        Debug.Log("Calque supprimé. Calques restants : " + layers.Count);
    }

    /// <summary>
    /// Moves the layer to newIndex in the list, where 0 is the bottom. An unknown layer or an
    /// out-of-range index is ignored. For example, with [A, B, C], moving A to 2 gives [B, C, A].
    /// The list entry gets the same sibling index under layersContainer.
    /// </summary>
    public void MoveLayer(EmblemLayer layer, int newIndex)
    {
        int oldIndex = layers.IndexOf(layer);
        if (oldIndex == -1 || newIndex < 0 || newIndex >= layers.Count)
            return;

        layers.RemoveAt(oldIndex);
        layers.Insert(newIndex, layer);

        layer.uiElement.transform.SetSiblingIndex(newIndex);
        SyncLayerOrder();

        Debug.Log($"Layer déplacé de {oldIndex} à {newIndex}");
    }

    /// <summary>
    /// Sets each layer's sibling index to its list index, in ascending order, so the preview's
    /// stacking matches the list.
    /// </summary>
    private void SyncLayerOrder()
    {
        for (int i = 0; i < layers.Count; i++)
        {
            layers[i].gameObject.transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Applies shapeSprites[shapeIndex] to the selected layer after checking the selection, the
    /// bounds and for a null slot; each failed check only logs and returns.
    /// </summary>
    public void SetShape(int shapeIndex)
    {
        Debug.Log($"SetShape appelé avec index : {shapeIndex}");

        if (selectedLayer == null)
        {
            Debug.LogError("ERREUR: Aucun calque sélectionné!");
            return;
        }

        if (shapeIndex < 0 || shapeIndex >= shapeSprites.Length)
        {
            Debug.LogError($"ERREUR: Index de forme invalide : {shapeIndex}");
            return;
        }

        if (shapeSprites[shapeIndex] == null)
        {
            Debug.LogError($"ERREUR: Le sprite à l'index {shapeIndex} est null!");
            return;
        }

        selectedLayer.SetSprite(shapeSprites[shapeIndex]);
        Debug.Log("Forme appliquée : " + shapeSprites[shapeIndex].name);
    }

    /// <summary>
    /// Runs the same checks as SetShape, but against letterSprites.
    /// </summary>
    public void SetLetter(int letterIndex)
    {
        Debug.Log($"SetLetter appelé avec index : {letterIndex}");

        if (selectedLayer == null)
        {
            Debug.LogError("ERREUR: Aucun calque sélectionné!");
            return;
        }

        if (letterIndex < 0 || letterIndex >= letterSprites.Length)
        {
            Debug.LogError($"ERREUR: Index de lettre invalide : {letterIndex}");
            return;
        }

        if (letterSprites[letterIndex] == null)
        {
            Debug.LogError($"ERREUR: Le sprite à l'index {letterIndex} est null!");
            return;
        }

        selectedLayer.SetSprite(letterSprites[letterIndex]);
        Debug.Log("Lettre appliquée : " + letterSprites[letterIndex].name);
    }

    /// <summary>
    /// Up means a higher list index, which draws later and so on top; the top layer stays where it
    /// is.
    /// </summary>
    public void MoveLayerUp()
    {
        if (selectedLayer == null) return;

        int currentIndex = layers.IndexOf(selectedLayer);
        if (currentIndex < layers.Count - 1)
        {
            MoveLayer(selectedLayer, currentIndex + 1);
        }
    }

    /// <summary>
    /// Down means a lower index; the layer at index 0, the bottom, stays where it is.
    /// </summary>
    public void MoveLayerDown()
    {
        if (selectedLayer == null) return;

        int currentIndex = layers.IndexOf(selectedLayer);
        if (currentIndex > 0)
        {
            MoveLayer(selectedLayer, currentIndex - 1);
        }
    }

    /// <summary>
    /// Both files share a timestamp with one-second resolution, so two saves within the same second
    /// write to the same pair of paths.
    /// </summary>
    public void SaveEmblem()
    {
        string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string folderPath = Application.persistentDataPath + "/Emblems/";
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        SaveAsPNG(folderPath + $"Emblem_{timestamp}.png");
        SaveAsJSON(folderPath + $"Emblem_{timestamp}.json");

        Debug.Log("Emblème sauvegardé dans : " + folderPath);
    }

    /// <summary>
    /// Renders the live preview through a temporary orthographic camera that sees only the UI
    /// layer, onto a transparent 512x512 target. It then reads the pixels back and writes a PNG.
    /// The orthographic size is half the preview's rect height, so a span of that many world units
    /// fills the image vertically.
    /// </summary>
    private void SaveAsPNG(string path)
    {
        int width = 512;
        int height = 512;

        // Créer une caméra temporaire pour la capture
        GameObject captureCamGO = new GameObject("TempCaptureCamera");
        Camera captureCam = captureCamGO.AddComponent<Camera>();
        captureCam.clearFlags = CameraClearFlags.SolidColor;
        captureCam.backgroundColor = new Color(0, 0, 0, 0);
        captureCam.orthographic = true;
        // Shifting 1 by the UI layer's number gives a single-bit culling mask.
        captureCam.cullingMask = 1 << LayerMask.NameToLayer("UI");

        // Positionner la caméra pour capturer l'emblème
        float cameraSize = emblemPreview.rect.height / 2f;
        captureCam.orthographicSize = cameraSize;

        // Positionner la caméra à la position de l'emblème
        Vector3 emblemWorldPos = emblemPreview.position;
        // Placing the camera 10 units toward -z puts it in front of the preview, because a new
        // camera faces +z.
        captureCam.transform.position = new Vector3(emblemWorldPos.x, emblemWorldPos.y, emblemWorldPos.z - 10);

        // Créer la render texture
        RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        rt.antiAliasing = 4;
        captureCam.targetTexture = rt;

        captureCam.Render();

        // Sauvegarder l'image
        RenderTexture.active = rt;
        Texture2D img = new Texture2D(width, height, TextureFormat.RGBA32, false);
        img.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        img.Apply();

        byte[] bytes = img.EncodeToPNG();
        File.WriteAllBytes(path, bytes);

        // Nettoyer
        RenderTexture.active = null;
        captureCam.targetTexture = null;
        Destroy(rt);
        Destroy(captureCamGO);
        Destroy(img);

        Debug.Log("Emblème sauvegardé en PNG : " + path);
    }

    /// <summary>
    /// Writes one LayerData per layer in list order, bottom first. Each stores the color as
    /// RRGGBBAA hex without '#', the sprite name (or an empty string), and the rect's anchored
    /// position, scale, z rotation and size.
    /// </summary>
    private void SaveAsJSON(string path)
    {
        EmblemData data = new EmblemData();
        data.description = descriptionInput.text;
        data.layers = new List<LayerData>();

        foreach (var layer in layers)
        {
            LayerData ld = new LayerData();
            ld.spriteName = layer.image.sprite != null ? layer.image.sprite.name : "";
            ld.color = ColorUtility.ToHtmlStringRGBA(layer.image.color);

            RectTransform rt = layer.gameObject.GetComponent<RectTransform>();
            ld.position = rt.anchoredPosition;
            ld.scale = rt.localScale;
            // The world-space z angle is stored; LoadEmblemFromJSON assigns it back as a world
            // rotation too.
            ld.rotation = rt.rotation.eulerAngles.z;
            ld.size = rt.sizeDelta;

            data.layers.Add(ld);
        }

        string json = JsonUtility.ToJson(data, true);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Returns without changes if the file is missing. Otherwise it destroys every current layer
    /// and list entry, rebuilds each saved layer the way AddNewLayer does but from the stored rect
    /// values, and selects the bottom layer if any were loaded.
    /// </summary>
    public void LoadEmblemFromJSON(string path)
    {
        if (!File.Exists(path)) return;

        string json = File.ReadAllText(path);
        EmblemData data = JsonUtility.FromJson<EmblemData>(json);

        // Nettoyer les calques existants
        foreach (var layer in layers)
        {
            Destroy(layer.gameObject);
            Destroy(layer.uiElement);
        }
        layers.Clear();

        // Recréer les calques
        descriptionInput.text = data.description;

        foreach (var layerData in data.layers)
        {
            GameObject layerGO = new GameObject("Layer");
            layerGO.transform.SetParent(emblemPreview, false);
            layerGO.layer = LayerMask.NameToLayer("UI");

            Image img = layerGO.AddComponent<Image>();
            Color parsedColor;
            // The saved hex has no '#', so one is added back. The parse result is ignored.
            ColorUtility.TryParseHtmlString("#" + layerData.color, out parsedColor);
            img.color = parsedColor;
            img.raycastTarget = true;

            // Trouver le sprite par son nom
            Sprite sprite = System.Array.Find(shapeSprites, s => s != null && s.name == layerData.spriteName);
            if (sprite == null)
                sprite = System.Array.Find(letterSprites, s => s != null && s.name == layerData.spriteName);
            img.sprite = sprite;

            RectTransform rt = layerGO.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = layerData.position;
            rt.localScale = layerData.scale;
            rt.rotation = Quaternion.Euler(0, 0, layerData.rotation);
            rt.sizeDelta = layerData.size;

            EmblemLayer layer = new EmblemLayer(layerGO, img);
            // layer is a fresh local on each iteration, so each click handler selects its own
            // layer.
            layerGO.AddComponent<EmblemElement>().onElementClicked += () => SelectLayer(layer);
            layers.Add(layer);
            // Called after layers.Add, so the entry labels run from 1 to n in load order.
            CreateLayerUI(layer);
        }

        if (layers.Count > 0)
            SelectLayer(layers[0]);

        SyncLayerOrder();
    }

    /// <summary>
    /// Writes the same file pair as SaveEmblem, but the PNG comes from copies of the layers
    /// rendered alone on a temporary canvas rather than from the live preview. The JSON is written
    /// first.
    /// </summary>
    public void SaveEmblemIsolated()
    {
        string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string folderPath = Application.persistentDataPath + "/Emblems/";
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        // Sauvegarder le JSON
        SaveAsJSON(folderPath + $"Emblem_{timestamp}.json");

        // Capturer l'image
        Texture2D emblemTexture = CaptureIsolatedEmblem(512, 512);
        if (emblemTexture != null)
        {
            byte[] bytes = emblemTexture.EncodeToPNG();
            string imagePath = folderPath + $"Emblem_{timestamp}.png";
            File.WriteAllBytes(imagePath, bytes);
            Debug.Log("Emblème sauvegardé : " + imagePath);

            // The texture returned by CaptureIsolatedEmblem belongs to this method and is
            // destroyed once encoded.
            Destroy(emblemTexture);
        }
    }
    /// <summary>
    /// Builds a temporary canvas in screen-space-camera mode at constant pixel size, and a camera
    /// 10 units back with an orthographic size of height/2, so the view spans the target's pixel
    /// height. It copies the layers onto the canvas, renders once and reads the pixels into a new
    /// Texture2D, which the caller must destroy.
    /// </summary>
    private Texture2D CaptureIsolatedEmblem(int width, int height)
    {
        // Créer un canvas temporaire
        GameObject tempCanvasGO = new GameObject("TempCanvas");
        Canvas tempCanvas = tempCanvasGO.AddComponent<Canvas>();
        tempCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        CanvasScaler scaler = tempCanvasGO.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;

        // Créer une caméra temporaire
        GameObject tempCameraGO = new GameObject("TempCamera");
        Camera tempCamera = tempCameraGO.AddComponent<Camera>();
        tempCamera.clearFlags = CameraClearFlags.SolidColor;
        tempCamera.backgroundColor = new Color(0, 0, 0, 0);

        // ORTHOGRAPHIC pour capturer en 2D
        tempCamera.orthographic = true;
        tempCamera.orthographicSize = height / 2f;
        tempCamera.nearClipPlane = 0.1f;
        tempCamera.farClipPlane = 100f;

        // Positionner la caméra en face du canvas
        tempCamera.transform.position = new Vector3(0, 0, -10);

        tempCanvas.worldCamera = tempCamera;
        // A plane distance of 10 puts the canvas at z 0, in front of the camera at z -10 and
        // inside its 0.1 to 100 clip range.
        tempCanvas.planeDistance = 10;

        // Copier les layers
        CopyEmblemLayers(tempCanvas.transform);

        // Créer la render texture
        RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        rt.antiAliasing = 4;
        tempCamera.targetTexture = rt;

        // Capturer
        tempCamera.Render();

        // Convertir en Texture2D
        RenderTexture.active = rt;
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        result.Apply();

        // Nettoyer
        RenderTexture.active = null;
        // Destroy is deferred, but Render and ReadPixels have already finished, so the result is
        // not affected.
        Destroy(tempCanvasGO);
        Destroy(tempCameraGO);
        rt.Release();

        return result;
    }

    /// <summary>
    /// Copies each layer's rect values, sprite, color and material onto a new object under parent,
    /// in list order, so the stacking matches the preview. The copies do not catch raycasts, and
    /// layers whose GameObject has been destroyed are skipped.
    /// </summary>
    private void CopyEmblemLayers(Transform parent)
    {
        foreach (EmblemLayer originalLayer in layers)
        {
            if (originalLayer.gameObject == null) continue;

            GameObject copy = new GameObject(originalLayer.gameObject.name + "_Copy");
            copy.transform.SetParent(parent, false);
            copy.layer = LayerMask.NameToLayer("UI");

            RectTransform originalRT = originalLayer.gameObject.GetComponent<RectTransform>();
            RectTransform copyRT = copy.AddComponent<RectTransform>();
            copyRT.anchorMin = originalRT.anchorMin;
            copyRT.anchorMax = originalRT.anchorMax;
            copyRT.pivot = originalRT.pivot;
            copyRT.anchoredPosition = originalRT.anchoredPosition;
            copyRT.sizeDelta = originalRT.sizeDelta;
            copyRT.localScale = originalRT.localScale;
            copyRT.localRotation = originalRT.localRotation;

            Image originalImage = originalLayer.image;
            Image copyImage = copy.AddComponent<Image>();
            copyImage.sprite = originalImage.sprite;
            copyImage.color = originalImage.color;
            copyImage.material = originalImage.material;
            copyImage.raycastTarget = false; // IMPORTANT

            // The Image type is copied only when there is a sprite; copies without a sprite keep
            // the default type and draw a flat colored rectangle.
            if (originalImage.sprite != null)
            {
                copyImage.type = originalImage.type;
                copyImage.preserveAspect = true;
            }

            Debug.Log($"Layer copié : {originalLayer.gameObject.name}");
        }
    }
}

/// <summary>
/// Pairs a preview layer's GameObject and Image with its list entry and optional icon; SetColor and
/// SetSprite update both the layer and the icon.
/// </summary>
[System.Serializable]
public class EmblemLayer
{
    public GameObject gameObject;
    public Image image;
    public GameObject uiElement;
    public Image uiPreviewImage;

    public EmblemLayer(GameObject go, Image img)
    {
        gameObject = go;
        image = img;
    }

    public void SetColor(Color color)
    {
        image.color = color;

        if (uiPreviewImage != null)
        {
            uiPreviewImage.color = color;
        }
    }

    /// <summary>
    /// A null sprite is rejected with a warning, leaving the current sprite in place, so this
    /// method cannot clear a layer's sprite.
    /// </summary>
    public void SetSprite(Sprite sprite)
    {
        if (sprite == null)
        {
            Debug.LogWarning("Tentative d'appliquer un sprite null!");
            return;
        }

        image.sprite = sprite;

        if (uiPreviewImage != null)
        {
            uiPreviewImage.sprite = sprite;
            uiPreviewImage.preserveAspect = true;
        }

        Debug.Log("Sprite appliqué avec succès : " + sprite.name);
    }
}

/// <summary>
/// The root object that SaveAsJSON writes and LoadEmblemFromJSON reads through JsonUtility.
/// </summary>
[System.Serializable]
public class EmblemData
{
    public string description;
    public List<LayerData> layers;
}

/// <summary>
/// One stored layer. spriteName is empty when there is no sprite, and rotation is the z angle in
/// degrees. position and size hold the RectTransform's anchored position and sizeDelta.
/// </summary>
[System.Serializable]
public class LayerData
{
    public string spriteName;
    public string color;
    public Vector2 position;
    public Vector3 scale;
    public float rotation;
    public Vector2 size;
}
