using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A horizontal compass bar that displays the player's current heading
/// and any number of named markers (world positions or fixed angles).
///
/// Setup:
///   1. Create a UI panel with a horizontal Mask + RectTransform (compassBar).
///   2. Assign this script to a GameObject in the scene.
///   3. Set up the Inspector references, then add markers via code or the inspector list.
///
/// Marker API (call from any script):
///   AddDynamicMarker(transform, label, …)  → returns an ID
///   RemoveDynamicMarker(id)
///   SetDynamicMarkerLabel(id, newText)
/// </summary>
public class CompassBar : NetworkBehaviour
{
    // ─────────────────────────────────────────────
    //  INSPECTOR
    // ─────────────────────────────────────────────

    [Header("References")]
    [SerializeField] RectTransform compassBar;   // the clipped horizontal panel
    Camera mainCamera;                      // defaults to Camera.main if left null
    [SerializeField] TMP_FontAsset font;              // optional – uses default if null

    [Header("Compass")]
    [SerializeField] [Range(60f, 360f)] private float compassFOV = 180f;

    [SerializeField] private bool hideOutOfRange = true;

    [SerializeField] [Range(0f, 50f)] private float fadeEdgePercent = 10f;

    [Header("Marker Appearance")]
    [SerializeField] private float markerHeight = 50f;   // total entry height in compass space
    [SerializeField] private float markerIconWidth = 4f;   // icon width within the entry
    [SerializeField] private float markerIconHeight = 20f;   // icon height within the entry
    [SerializeField] private int labelFontSize = 20;

    [Header("Cardinals")]
    [SerializeField] private bool showCardinals = true;
    [SerializeField] private Color cardinalColor = Color.white;
    [SerializeField] private Color subCardinalColor = new Color(0.72f, 0.72f, 0.72f);

    [SerializeField] private float playerIconScale = 1;
    
    [Header("Boat Marker")]
    [SerializeField] private string boatLabel = "Marker";
    private int boatID;
    [SerializeField] private Color boatColor = Color.brown;
    [SerializeField] private float boatIconScale = 1;
    
    [Header("Player Marker")]
    [SerializeField] private Sprite playerIcon;
    [SerializeField] private Sprite boatIcon;

    [Header("Static Markers")]
    [SerializeField] List<MarkerData> staticMarkers = new List<MarkerData>();

    // ─────────────────────────────────────────────
    //  PRIVATE STATE
    // ─────────────────────────────────────────────

    private float barHalfWidth => compassBar.rect.width * 0.5f;

    [Header("Privates")]
    private readonly List<MarkerEntry> markers = new List<MarkerEntry>();

    // ── auto-increment id counter for dynamic markers ──
    private static int _idCounter = 0;

    // ─────────────────────────────────────────────
    //  LIFECYCLE
    // ─────────────────────────────────────────────

    void Start()
    {
        
        if (mainCamera == null)
            mainCamera = Camera.main;

        if (showCardinals)
            SpawnCardinals();

        foreach (var m in staticMarkers)
            SpawnMarker(m);
    }

    void OnEnable()
    {
        // Subscribes only if the lobby manager already exists at enable time; OnDisable
        // unsubscribes, so a compass of an earlier game gets no later game's start.
        if (LobbyRoomManager.singleton != null)
            LobbyRoomManager.singleton.onGameStartEvent += OnGameStart;
    }

    void OnDisable()
    {
        if (LobbyRoomManager.singleton != null)
            LobbyRoomManager.singleton.onGameStartEvent -= OnGameStart;
    }

    void OnGameStart()
    {
        // Runs where the server's connection list is filled; each client then receives one marker
        // RPC per connected player.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn.identity == null) continue;
            
            var playerData = (LobbyAuthenticator.PlayerAuthData)conn.authenticationData;
            RpcCreatePlayerMarkers(conn.identity, playerData);
        }
            
        
        RpcCreateBoatMarkers();
    }

    [ClientRpc]
    void RpcCreatePlayerMarkers(NetworkIdentity id, LobbyAuthenticator.PlayerAuthData playerData)
    {
        // Each client skips its own player, so only teammates get a marker.
        if (id == NetworkClient.localPlayer)
            return;
        
        MarkerData markerData = new()
        {
            label = "",
            markerType = MarkerType.WorldPosition,
            worldTransform = id.transform,
            icon = playerIcon,
            color = playerData.color,
            iconScale = playerIconScale,
        };
        
        SpawnMarker(markerData);
    }
    
    [ClientRpc]
    void RpcCreateBoatMarkers()
    {
        // A boat not spawned yet on this client leaves the marker without a target, which
        // LateUpdate attaches once the boat is there.
        var boat = FindFirstObjectByType<Boat>();
        boatID = AddDynamicMarker(boat != null ? boat.transform : null, boatLabel, icon: boatIcon, color: boatColor, iconScale: boatIconScale);
    }
    

    void LateUpdate()
    {
        if(mainCamera == null) mainCamera = Camera.main;
        if (mainCamera == null || compassBar == null) return;

        // The boat marker may lose its target when the boat object is replaced or is not yet
        // spawned, so it is reattached each frame until a Boat is found.
        var boatEntry = markers.Find(m => m.id == boatID && m.data == null);
        if (boatEntry != null && boatEntry.target == null)
        {
            var boat = FindFirstObjectByType<Boat>();
            Transform boatTransform = boat != null ? boat.transform : null;
            if (boatTransform)
                SetDynamicMarkerTarget(boatID, boatTransform);
        }

        float camYaw = mainCamera.transform.eulerAngles.y;
        float halfWidth = barHalfWidth;

        // A zero-width bar (e.g. before the first layout) would make every marker sit at x = 0, so
        // updates wait until the bar has a width.
        if (halfWidth <= 0f) return;

        foreach (var entry in markers)
            UpdateEntry(entry, camYaw, halfWidth);
    }

    // ─────────────────────────────────────────────
    //  PER-FRAME UPDATE
    // ─────────────────────────────────────────────

    void UpdateEntry(MarkerEntry entry, float camYaw, float halfWidth)
    {
        // Resolve world angle
        float targetAngle;

        if (entry.data != null && entry.data.markerType == MarkerType.FixedAngle)
        {
            // Fixed angles are used as is; the inspector range keeps them in 0..360.
            targetAngle = entry.data.fixedAngle % 360f;
        }
        else
        {
            var t = entry.data != null ? entry.data.worldTransform : entry.target;
            if (t == null) { SetVisible(entry, false); return; }
            targetAngle = WorldToCompassAngle(t.position);
        }

        // Signed angle diff: -180..180
        float angleDiff = Mathf.DeltaAngle(camYaw, targetAngle);

        // Is it within FOV at all?
        bool inRange = Mathf.Abs(angleDiff) <= compassFOV * 0.5f;

        if (hideOutOfRange && !inRange)
        {
            SetVisible(entry, false);
            return;
        }

        SetVisible(entry, true);

        // Map angle → local X inside the bar
        float localX = (angleDiff / (compassFOV * 0.5f)) * halfWidth;

        entry.rect.anchoredPosition = new Vector2(localX, 0f);

        // Edge fade: alpha = 1 outside fade zone, fades to 0 at bar edge
        float alpha = GetEdgeAlpha(localX, halfWidth);
        // Alpha is written every frame, so any alpha set through SetDynamicMarkerColor is
        // overwritten here.
        SetEntryAlpha(entry, alpha);
    }

    /// <summary>
    /// Returns 0..1 where 1 = fully visible (center of bar) and 0 = fully transparent (at bar edge).
    /// A fade zone of half of fadeEdgePercent % of the half-width is applied at each edge.
    /// </summary>
    float GetEdgeAlpha(float localX, float halfWidth)
    {
        if (fadeEdgePercent <= 0f) return 1f;

        // Only half the percentage is used, e.g. 10% of a 400 px half-width fades over the outer
        // 20 px.
        float fadeBoundary = halfWidth * ((fadeEdgePercent * 0.5f) / 100f);
        if (fadeBoundary <= 0f) return 1f;

        // Markers past the edge (possible when hideOutOfRange is off) get 0 from the clamp.
        return Mathf.Clamp01((halfWidth - Mathf.Abs(localX)) / fadeBoundary);
    }

    static void SetEntryAlpha(MarkerEntry entry, float alpha)
    {
        if (entry.iconImage != null)
        {
            var c = entry.iconImage.color;
            c.a = alpha;
            entry.iconImage.color = c;
        }
        if (entry.labelTMP != null)
        {
            var c = entry.labelTMP.color;
            c.a = alpha;
            entry.labelTMP.color = c;
        }
    }

    // ─────────────────────────────────────────────
    //  HELPERS
    // ─────────────────────────────────────────────

    float WorldToCompassAngle(Vector3 worldPos)
    {
        Vector3 dir = worldPos - mainCamera.transform.position;
        dir.y = 0f;
        // A target almost straight above or below the camera has no horizontal direction; it reads
        // as north.
        if (dir.sqrMagnitude < 0.001f) return 0f;
        // Atan2(x, z) measures clockwise from +Z, matching Unity yaw; adding 360 before the modulo
        // maps -90 to 270.
        return (Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg + 360f) % 360f;
    }

    static void SetVisible(MarkerEntry entry, bool visible)
    {
        // Only toggles on change, which avoids repeated enable/disable callbacks each frame.
        if (entry.rect.gameObject.activeSelf != visible)
            entry.rect.gameObject.SetActive(visible);
    }

    // ─────────────────────────────────────────────
    //  PUBLIC API  (called by other scripts)
    // ─────────────────────────────────────────────

    /// <summary>
    /// Adds a moving marker that tracks a world Transform.
    /// Returns an id you can use to remove / update it later.
    /// </summary>
    public int AddDynamicMarker(Transform target, string label, Sprite icon = null, Color? color = null, float iconScale = 1f)
    {
        var entry = BuildEntry(label, icon, color ?? Color.white, iconScale);
        // The counter is static, so ids stay unique across all CompassBar instances and start at
        // 1, never clashing with the 0 of static markers.
        entry.id = ++_idCounter;
        entry.target = target;
        markers.Add(entry);
        return entry.id;
    }

    /// <summary>Removes a dynamic marker by the id returned from AddDynamicMarker.</summary>
    public void RemoveDynamicMarker(int id)
    {
        // Matching on data == null limits removal to dynamic markers, as static ones also share id
        // 0.
        var entry = markers.Find(e => e.id == id && e.data == null);
        if (entry == null) return;
        Destroy(entry.rect.gameObject);
        markers.Remove(entry);
    }

    /// <summary>Updates the label text of a dynamic marker.</summary>
    public void SetDynamicMarkerLabel(int id, string newLabel)
    {
        var entry = markers.Find(e => e.id == id && e.data == null);
        if (entry?.labelTMP != null)
            entry.labelTMP.text = newLabel;
    }
    
    /// <summary>Updates the color of a dynamic marker.</summary>
    public void SetDynamicMarkerColor(int id, Color color)
    {
        var entry = markers.Find(e => e.id == id && e.data == null);
        if (entry == null) return;
        if (entry.iconImage != null) entry.iconImage.color = color;
        if (entry.labelTMP != null) entry.labelTMP.color = color;
    }

    /// <summary>Updates the target Transform of a dynamic marker.</summary>
    public void SetDynamicMarkerTarget(int id, Transform target)
    {
        var entry = markers.Find(e => e.id == id && e.data == null);
        if (entry == null) return;
        // The target only changes when the entry has an icon Image; BuildEntry always creates one.
        if (entry.iconImage != null)
            entry.target = target;
    }

    // ─────────────────────────────────────────────
    //  INTERNALS
    // ─────────────────────────────────────────────

    void SpawnMarker(MarkerData data)
    {
        // Static markers keep their MarkerData, which is how UpdateEntry and the dynamic-marker
        // API tell them apart.
        var entry = BuildEntry(data.label, data.icon, data.color, data.iconScale);
        entry.data = data;
        markers.Add(entry);
    }

    void SpawnCardinals()
    {
        (string label, float angle, bool primary)[] defs =
        {
            ("N",0f,true),("NE",45f,false),("E",90f,true),("SE",135f,false),
            ("S",180f,true),("SW",225f,false),("W",270f,true),("NW",315f,false),
        };

        foreach (var (label, angle, primary) in defs)
            SpawnMarker(new MarkerData { label = label, markerType = MarkerType.FixedAngle, fixedAngle = angle, color = primary ? cardinalColor : subCardinalColor });
    }

    MarkerEntry BuildEntry(string label, Sprite icon, Color color, float iconScale = 1f)
    {
        // ── container (root) ──
        var containerGO = new GameObject(label, typeof(RectTransform));
        var container = containerGO.GetComponent<RectTransform>();
        container.SetParent(compassBar, false);
        container.anchorMin = new Vector2(0.5f, 0.5f);
        container.anchorMax = new Vector2(0.5f, 0.5f);
        container.pivot = new Vector2(0.5f, 0.5f);
        container.sizeDelta = new Vector2(markerIconWidth, markerHeight);
        container.anchoredPosition = Vector2.zero;

        // ── icon (center, top-anchored, pivot top-bottom) ──
        var iconGO = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        var iconRT = iconGO.GetComponent<RectTransform>();
        iconRT.SetParent(container, false);
        iconRT.anchorMin = new Vector2(0.5f, 1f);
        iconRT.anchorMax = new Vector2(0.5f, 1f);
        iconRT.pivot = new Vector2(0.5f, 1f);
        // With a sprite the icon is three times wider than the plain tick used for cardinals.
        iconRT.sizeDelta = new Vector2(icon != null ? markerIconWidth * 3 : markerIconWidth, markerIconHeight);
        iconRT.anchoredPosition = Vector2.zero;
        iconRT.localScale = new Vector3(iconScale, iconScale, iconScale);
        var img = iconGO.GetComponent<Image>();
        img.sprite = icon;
        img.color = color;

        // ── label (bottom, center-anchored, scales with entry) ──
        var labelGO = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
        var labelRT = labelGO.GetComponent<RectTransform>();
        labelRT.SetParent(container, false);
        labelRT.anchorMin = new Vector2(0.5f, 0f);
        labelRT.anchorMax = new Vector2(0.5f, 0f);
        // A 0.6 pivot lifts the label slightly over the container bottom so its baseline sits
        // under the icon.
        labelRT.pivot = new Vector2(0.5f, 0.6f);
        // Generous width so scaleY never squishes text horizontally.
        // Height is driven by fontSize so scaleY only shifts the baseline,
        // never clips the glyphs.
        labelRT.sizeDelta = new Vector2(labelFontSize * 4f, labelFontSize * 2f);
        labelRT.anchoredPosition = Vector2.zero;
        var txt = labelGO.GetComponent<TextMeshProUGUI>();
        txt.text = label;
        txt.fontSize = labelFontSize;
        txt.alignment = TextAlignmentOptions.Bottom;
        txt.color = color;
        txt.overflowMode = TextOverflowModes.Overflow;
        // A null font leaves TextMeshPro to fall back on its default font asset.
        txt.font = font;

        return new MarkerEntry { rect = container, iconImage = img, labelTMP = txt };
    }

    void OnDestroy()
    {
        // Marker GameObjects are children of compassBar, so they are destroyed with it; this only
        // drops the references.
        markers.Clear();
    }

    // ─────────────────────────────────────────────
    //  DATA STRUCTURES
    // ─────────────────────────────────────────────

    public enum MarkerType { WorldPosition, FixedAngle }

    [Serializable]
    public class MarkerData
    {
        public MarkerType markerType;
        public Transform worldTransform;    // for WorldPosition markers

        [Range(0f, 360f)]
        public float fixedAngle;            // for FixedAngle markers (0=N,90=E,180=S,270=W)

        public Sprite icon;
        public string label = "Marker";
        public Color color = Color.white;
        public float iconScale = 1f;
    }

    class MarkerEntry
    {
        public RectTransform rect;
        public Image iconImage;
        public TextMeshProUGUI labelTMP;
        public MarkerData data;             // null for dynamic markers
        public int id;                      // 0 for static markers
        public Transform target;
    }
}
