/*
 * Drives the local player's HUD from the player's hp, oxygene and depth. It shows a health bar
 * that rises while life changes, with a green fill that eases to the current life and a red fill
 * that lags after damage. A crack post-process material gains cracks as life falls, and a water
 * overlay is sent to OxygenWaterFeature after a long stay deep. Start caches panel positions and
 * binds input actions, and Update waits until a player is assigned or found before running its
 * steps in a fixed order. Public methods open and close the quest popup, quest inventory,
 * inventory and build menu, and some of them also set the cursor and player.inMenu.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerUI : MonoBehaviour
{
    [Header("Référence joueur (laisse vide, trouvé automatiquement)")]
    [SerializeField] private Player player;

    // ─────────────────────────────────────────────────────────────────────────
    // Vie (HealthBarBack avec barres rouge + verte)
    // ─────────────────────────────────────────────────────────────────────────
    [Header("Vie — HealthBarBack + image fill")]
    [SerializeField] private RectTransform healthBarRoot;
    /// <summary>
    /// ApplyFill sets this fill's width from the parent's width minus twice its own anchored x, so
    /// the left inset is applied on the right side too.
    /// </summary>
    [SerializeField] private RectTransform healthFill;

    [Header("Barre rouge (suit avec délai)")]
    [SerializeField] private RectTransform healthFillRed;
    [Tooltip("Délai en secondes avant que la rouge commence à suivre")]
    [SerializeField] private float redBarDelay = 0.4f;
    [Tooltip("Vitesse à laquelle la rouge rattrape la verte")]
    [SerializeField] private float redBarSpeed = 3f;

    // ─────────────────────────────────────────────────────────────────────────
    // Popup quête
    // ─────────────────────────────────────────────────────────────────────────
    [Header("Popup quête — QuestPopUpBack (glisse par la gauche)")]
    [SerializeField] private RectTransform questPopupRoot;
    /// <summary>
    /// This image is hidden while the quest popup is open and shown again when the popup closes.
    /// </summary>
    [SerializeField] private RectTransform questsInfoImage;

    // ─────────────────────────────────────────────────────────────────────────
    // Inventaire quête (QuestInv, caché à droite)
    // ─────────────────────────────────────────────────────────────────────────
    [Header("Inventaire quête — QuestInv (hors écran quand caché)")]
    [SerializeField] private RectTransform questInv;
    /// <summary>
    /// This offset is added to the quest inventory's starting x to park it off-screen to the right.
    /// ShowQuestInv snaps it back with no animation.
    /// </summary>
    [SerializeField] private float questInvHideOffsetX = 3000f;

    // ─────────────────────────────────────────────────────────────────────────
    // Inventaire joueur (InventoryPanelLayout, plus plein écran)
    // ─────────────────────────────────────────────────────────────────────────
    [Header("Inventaire — InventoryBack (on/off)")]
    [SerializeField] private RectTransform inventoryRoot;

    // ─────────────────────────────────────────────────────────────────────────
    [Header("Build Menu — Build Menu (on/off)")]
    [SerializeField] private RectTransform buildRoot;
    // ─────────────────────────────────────────────────────────────────────────

    // Offsets hors-écran
    [Header("Offsets hors-écran (px)")]
    [SerializeField] private float questHideOffsetX = 0f;

    /// <summary>
    /// The ratio is used when questPopupRoot is missing, and by RecalculateOffsets while the popup
    /// is visible. For example, 0.45 of a 1920 px wide screen gives an offset of -864 px.
    /// </summary>
    [Header("Offsets hors-écran (ratio écran)")]
    [SerializeField] private float questHideRatioX = 0.45f;

    // Vie
    [Header("Valeurs max")]
    [SerializeField] private int maxLife = 100;
    /// <summary>
    /// maxLife and maxO2 divide the player's values to get the 0–1 fill fractions and also cap
    /// auto-regen. maxLife also sets the crack count.
    /// </summary>
    [SerializeField] private int maxO2 = 100;

    [Header("Animation")]
    [SerializeField] private float slideSpeed = 10f;
    [SerializeField] private float fillSpeed = 8f;
    /// <summary>
    /// This is the number of seconds the health bar stays raised after life is back at maxLife,
    /// before it slides down.
    /// </summary>
    [SerializeField] private float hideDelay = 2f;

    [Header("Barre de vie — Slide vertical (px)")]
    [Tooltip("Décalage vers le HAUT quand la barre est visible (positif = monte)")]
    [SerializeField] private float barShowOffsetY = 350f;

    /// <summary>
    /// These amounts are sent by the debug actions, and the gain actions reuse the same amounts.
    /// </summary>
    [Header("Debug — perte par appui touche")]
    [SerializeField] private int lifeLoseAmount = 10;
    [SerializeField] private int oxygenLoseAmount = 10;

    // ─── NOUVEAU : Crack Post Process ───
    [Header("Crack Post Process")]
    [SerializeField] private Material crackPostMaterial;
    /// <summary>
    /// This is the maximum change per second of the _HP value sent to the crack shader, as a life
    /// fraction. At 0.4, a drop from full to 60% is revealed in one second.
    /// </summary>
    [SerializeField] private float crackRevealSpeed = 0.4f;
    [Tooltip("Une nouvelle fissure apparaît tous les N points de vie perdus")]
    [SerializeField] private int crackHPStep = 7;

    [Header("Oxygen Water")]
    [SerializeField] private OxygenWaterFeature oxygenWaterFeature;
    [SerializeField] private float oxygenWaterDelay = 60f; // secondes avant activation
    [SerializeField] private float oxygenWaterFadeSpeed = 20f; // vitesse de progression en points/sec
    /// <summary>
    /// This is the value last sent to OxygenWaterFeature.SetO2, from 0 to 100. It moves toward its
    /// target each frame instead of jumping.
    /// </summary>
    private float _currentO2Visual = 100f;
    /// <summary>
    /// This counts the seconds spent continuously below depth -1. Returning to -1 or above clears
    /// it and turns the water overlay off.
    /// </summary>
    private float _oxygenWaterTimer;
    private bool _oxygenWaterActive;
    /// <summary>
    /// This matches the length of _seedPropNames. The crack count is clamped to it, so every seed
    /// index has a property name.
    /// </summary>
    private const int MAX_CRACKS = 15;  // limite dure côté C#

    [Header("Auto-regen")]
    [SerializeField] private float regenDelay = 3f;   // secondes avant regen
    /// <summary>
    /// Life ticks add 5 each, so this same rate gives 50 life per second, while oxygen ticks add 1.
    /// </summary>
    [SerializeField] private float regenTickRate = 0.1f; // 10 pts/sec
    /// <summary>
    /// There are separate tick timers for oxygen and life. Each is set to 0 on a drop, so the first
    /// regen command fires as soon as regenDelay has run out.
    /// </summary>
    private float _regenTickTimer;
    private float _regenLifeTickTimer;
    /// <summary>
    /// ApplyFill reads these fractions of max for the green and red widths. HandleBars and
    /// InitWithPlayer write them.
    /// </summary>
    private float _healthFillTarget = 1f;
    private float _oxygenFillTarget = 1f;
    private float _redFillTarget = 1f;

    /// <summary>
    /// This is true once the water overlay is active and its visual oxygen has fallen to 10 or
    /// below.
    /// </summary>
    public bool IsOverlayFull => _oxygenWaterActive && _currentO2Visual <= 10f;
    public bool OxygenWaterActive => _oxygenWaterActive;

    /// <summary>
    /// The screen size is compared with this each frame, so RecalculateOffsets runs only on a
    /// resize.
    /// </summary>
    private Vector2 _lastScreenSize;
    /// <summary>
    /// These countdowns start from regenDelay after a drop in life or oxygen. Regen ticks begin
    /// only when they reach zero.
    /// </summary>
    private float _lifeRegenTimer;
    private float _o2RegenTimer;

    /// <summary>
    /// Rest is the designed position, and show is rest raised by barShowOffsetY. Hide equals rest,
    /// so hiding returns the bar to where it was placed.
    /// </summary>
    private Vector2 _healthRestPos;
    private Vector2 _healthShowPos;
    private Vector2 _healthHidePos;
    private Vector2 _healthTargetPos;

    /// <summary>
    /// _questShowPos is the popup's designed position. _questTargetPos is where ApplySlide moves
    /// the popup: either that position or one shifted left by questHideOffsetX.
    /// </summary>
    private Vector2 _questShowPos;
    private Vector2 _questInvShowPos;
    private Vector2 _questTargetPos;

    /// <summary>
    /// These are the values from the previous HandleBars call. Comparing against them detects
    /// damage, healing and oxygen loss.
    /// </summary>
    private float _prevLife;
    private float _prevO2;
    private float _healthHideTimer;
    private bool _healthVisible;
    private bool _questVisible;
    private bool _questInvVisible;

    private float _redBarTimer;       // chrono avant que la rouge commence à suivre
    private bool _redBarWaiting;      // true = la rouge attend son délai

    private InputAction _actionQuestFollow;
    private InputAction _actionQuest;
    private InputAction _actionInventory;
    /// <summary>
    /// These are kept so OnDestroy can remove the same delegate instances that Start added.
    /// </summary>
    private System.Action<InputAction.CallbackContext> _onInventoryPerformed, _onQuestPerformed;
    private InputAction _actionLifeLose;
    private InputAction _actionOxygenLose;
    private InputAction _actionLifeGain;
    private InputAction _actionOxygenGain;

    /// <summary>
    /// InitWithPlayer sets this flag. Update returns early until then, because every step reads
    /// player.
    /// </summary>
    private bool _initialized;

    // ─────────────────────────────────────────────────────────────────────────

    void Awake() { }

    /// <summary>
    /// Start reads the designed anchored positions before moving anything, since the shown
    /// positions are derived from them.
    /// </summary>
    void Start()
    {
        // Barre de vie
        if (healthBarRoot != null)
        {
            _healthRestPos = healthBarRoot.anchoredPosition;
            _healthShowPos = _healthRestPos + new Vector2(0f, barShowOffsetY);
            _healthHidePos = _healthRestPos;
        }
        _healthTargetPos = _healthHidePos;
        // The bar starts hidden, which is also its rest position.
        if (healthBarRoot != null) healthBarRoot.anchoredPosition = _healthHidePos;

        // Popup quête
        if (questPopupRoot != null)
        {
            // The hidden offset is the popup width plus a 20 px margin, to the left. A 400 px
            // popup is placed 420 px left of its designed position.
            questHideOffsetX = -(questPopupRoot.rect.width + 20f);
            _questShowPos = questPopupRoot.anchoredPosition;
        }
        else
        {
            questHideOffsetX = -Screen.width * questHideRatioX;
            _questShowPos = Vector2.zero;
        }
        // The popup starts hidden, and ApplySlide keeps it there until ShowQuestPopup changes the
        // target.
        _questTargetPos = _questShowPos + new Vector2(questHideOffsetX, 0f);
        if (questPopupRoot != null) questPopupRoot.anchoredPosition = _questTargetPos;

        // Quest inv
        if (questInv != null)
        {
            _questInvShowPos = questInv.anchoredPosition;
            questInv.anchoredPosition = _questInvShowPos + new Vector2(questInvHideOffsetX, 0f);
        }

        // Inventaire joueur on désactive juste le GameObject, la position ne bouge pas
        if (inventoryRoot != null) inventoryRoot.gameObject.SetActive(false);
        // NOUVEAU : reset crack material au démarrage
        ResetCrackMaterial();

        // Inputs
        _actionQuestFollow = InputSystem.actions.FindAction("QuestPopUp", throwIfNotFound: false);
        // FindAction with throwIfNotFound set to false returns null for a missing name in the
        // project-wide actions, so every use below checks for null.
        _actionQuest = InputSystem.actions.FindAction("QuestInv", throwIfNotFound: false);
        _actionInventory = InputSystem.actions.FindAction("Inventory", throwIfNotFound: false);
        _actionLifeLose = InputSystem.actions.FindAction("LifeLose", throwIfNotFound: false);
        _actionOxygenLose = InputSystem.actions.FindAction("OxygenLose", throwIfNotFound: false);
        _actionLifeGain = InputSystem.actions.FindAction("LifeGain", throwIfNotFound: false);
        _actionOxygenGain = InputSystem.actions.FindAction("OxygenGain", throwIfNotFound: false);

        // N-blocage : on ne bloque plus les actions de debug
        // (elles servent à tester et sont pratiques en dev)
        _actionLifeLose?.Enable();


        _actionOxygenLose?.Enable();


        _actionLifeGain?.Enable();


        _actionOxygenGain?.Enable();


        // The inventory and quest inventory toggle through performed callbacks. The quest popup is
        // polled in HandleInputToggles and the debug actions in HandleDebugInputs, and only the
        // debug actions are explicitly enabled here.
        if (_actionInventory != null)
            _actionInventory.performed += _onInventoryPerformed = _ => ToggleInventory();

        if (_actionQuest != null)
            _actionQuest.performed += _onQuestPerformed = _ => ToggleQuestInv();

        // This seeds the resize check, so the first Update does not call RecalculateOffsets.
        _lastScreenSize = new Vector2(Screen.width, Screen.height);

        // Either way, InitWithPlayer runs once a player exists. With the coroutine, Update stays
        // idle for the frames spent searching.
        if (player == null)
            StartCoroutine(WaitForLocalPlayer());
        else
            InitWithPlayer();
    }

    /// <summary>
    /// OnDestroy sets the water overlay back to full oxygen and clears the crack material, so a
    /// later scene does not start with leftover water or cracks.
    /// </summary>
    void OnDestroy()
    {
        // The actions outlive the HUD: its handlers go with it.
        if (_actionInventory != null) _actionInventory.performed -= _onInventoryPerformed;
        if (_actionQuest != null) _actionQuest.performed -= _onQuestPerformed;
        // Remet command les values a cause que play UI est un singleton
        OxygenWaterFeature.Instance?.SetO2(100f);
        // NOUVEAU : reset crack material
        if (crackPostMaterial != null) ResetCrackMaterial();
    }

    /// <summary>
    /// This sets life to full, the crack count to zero and all MAX_CRACKS seed properties to 0.
    /// PushSeedsToMaterial later writes the same properties.
    /// </summary>
    private void ResetCrackMaterial()
    {
        if (crackPostMaterial == null) return;
        crackPostMaterial.SetFloat("_HP", 1f);
        crackPostMaterial.SetFloat("_CrackCount", 0f);
        // Reset dynamique de tous les seeds possibles, pas juste un hardcodé
        for (int i = 0; i < MAX_CRACKS; i++)
            crackPostMaterial.SetFloat(_seedPropNames[i], 0f);
    }

    /// <summary>
    /// This polls every frame for a Player whose isLocalPlayer is set, so the HUD binds only to
    /// this client's player. It keeps polling until one appears.
    /// </summary>
    private System.Collections.IEnumerator WaitForLocalPlayer()
    {
        while (player == null)
        {
            foreach (var p in FindObjectsByType<Player>(FindObjectsSortMode.None))
            {
                if (p.isLocalPlayer)
                {
                    player = p;
                    break;
                }
            }
            yield return null;
        }
        InitWithPlayer();
    }

    /// <summary>
    /// The previous values are seeded with the player's current ones, so the first HandleBars sees
    /// no change and does not raise the bar or start the regen delays. This also clears the water
    /// state and sets the overlay back to full oxygen.
    /// </summary>
    private void InitWithPlayer()
    {
        _prevLife = player.hp;
        _prevO2 = player.oxygene;

        // N-sync : les barres de fill se synchronisent déjà dans Update via HandleBars,
        // mais on met les targets à jour ici pour éviter le frame 1 en mauvaise position.
        _redFillTarget = 1f;

        _initialized = true;
        _oxygenWaterTimer = 0f;
        _oxygenWaterActive = false;
        OxygenWaterFeature.Instance?.SetO2(100f);

    }

    /// <summary>
    /// HandleBars runs before ApplySlide and ApplyFill, so the slide and the fills chase this
    /// frame's targets.
    /// </summary>
    void Update()
    {
        if (!_initialized) return;

        Vector2 newSize = new Vector2(Screen.width, Screen.height);
        if (newSize != _lastScreenSize)
        {
            _lastScreenSize = newSize;
            RecalculateOffsets();
        }

        // Depth -1 or above counts as the surface, and the timer and overlay reset at once. Below
        // it, the overlay turns on after oxygenWaterDelay seconds (60 by default) and stays on
        // until the player rises.
        if (player.depth >= -1f) {
            _oxygenWaterTimer = 0f;
            _oxygenWaterActive = false;
        }
        else {
            _oxygenWaterTimer += Time.deltaTime;
            if (_oxygenWaterTimer >= oxygenWaterDelay) {
                _oxygenWaterActive = true;
            }
        }

        HandleBuildMutex();
        HandleDebugInputs();
        HandleBars();
        HandleInputToggles();
        ApplySlide();
        ApplyFill();
    }

    private void ApplySlide()
    {
        float step = Time.deltaTime * slideSpeed;

        if (healthBarRoot != null)
            healthBarRoot.anchoredPosition = Vector2.Lerp(healthBarRoot.anchoredPosition, _healthTargetPos, step);
        if (questPopupRoot != null)
            questPopupRoot.anchoredPosition = Vector2.Lerp(questPopupRoot.anchoredPosition, _questTargetPos, step);
    }

    /// <summary>
    /// The green fill lerps to its target at fillSpeed. The red fill moves only once its wait has
    /// passed, then lerps at redBarSpeed.
    /// </summary>
    private void ApplyFill()
    {
        if (healthFill == null) return;
        // For example, a 300 px parent with the fill inset 5 px gives 290 px, and at 50 life out
        // of 100 the green target is 145 px.
        float barWidth = healthFill.parent.GetComponent<RectTransform>().rect.width - healthFill.anchoredPosition.x * 2f;

        // Barre verte — suit immédiatement
        float greenWidth = barWidth * Mathf.Clamp01(_healthFillTarget);
        float newGreenWidth = Mathf.Lerp(healthFill.sizeDelta.x, greenWidth, Time.deltaTime * fillSpeed);
        healthFill.sizeDelta = new Vector2(newGreenWidth, healthFill.sizeDelta.y);

        // Barre rouge — attend son délai puis suit plus lentement
        if (healthFillRed != null)
        {
            // The wait counts up here, so the red bar stays put for redBarDelay seconds after the
            // last drop. Another drop during the wait restarts it from 0.
            if (_redBarWaiting)
            {
                _redBarTimer += Time.deltaTime;
                if (_redBarTimer >= redBarDelay)
                    _redBarWaiting = false;
            }
            else
            {
                float redWidth = barWidth * Mathf.Clamp01(_redFillTarget);
                float newRedWidth = Mathf.Lerp(healthFillRed.sizeDelta.x, redWidth, Time.deltaTime * redBarSpeed);
                // Lerp alone only approaches the target, so snapping within 0.5 px makes the red
                // bar land exactly on it.
                if (Mathf.Abs(newRedWidth - redWidth) < 0.5f) newRedWidth = redWidth;
                healthFillRed.sizeDelta = new Vector2(newRedWidth, healthFillRed.sizeDelta.y);
            }
        }
    }
    

    /// <summary>
    /// While the popup is hidden, this recomputes the off-screen offset from the popup's width and
    /// retargets it, so it stays just out of view after a resize. Otherwise only the ratio offset
    /// is stored, and HideQuestPopup recomputes from the width when a root exists.
    /// </summary>
    private void RecalculateOffsets()
    {
        if (!_questVisible && questPopupRoot != null)
        {
            questHideOffsetX = -(questPopupRoot.rect.width + 20f);
            _questTargetPos = _questShowPos + new Vector2(questHideOffsetX, 0f);
            return;
        }
        questHideOffsetX = -Screen.width * questHideRatioX;
    }

    /// <summary>
    /// This value is sent as _HP and eased toward the life fraction at crackRevealSpeed.
    /// </summary>
    private float _crackDisplayHP = 1f;
    /// <summary>
    /// The list holds one random seed from 0 to 1 per crack, in order. Existing seeds are kept as
    /// the count grows, so earlier seeds stay unchanged.
    /// </summary>
    private System.Collections.Generic.List<float> _crackSeeds = new System.Collections.Generic.List<float>();

    // Cache des noms de propriétés shader (évite les concaténations coûteuses à chaque frame)
    private static readonly string[] _seedPropNames = new string[]
    {
        "_CrackSeeds0",  "_CrackSeeds1",  "_CrackSeeds2",  "_CrackSeeds3",  "_CrackSeeds4",
        "_CrackSeeds5",  "_CrackSeeds6",  "_CrackSeeds7",  "_CrackSeeds8",  "_CrackSeeds9",
        "_CrackSeeds10", "_CrackSeeds11", "_CrackSeeds12", "_CrackSeeds13", "_CrackSeeds14"
    };

    /// <summary>
    /// This turns life into a crack count and an eased _HP value for the post-process material.
    /// HandleBars calls it every frame.
    /// </summary>
    private void UpdateCrackVisuals(float currentLife)
    {
        if (crackPostMaterial == null) return;

        // 1. Combien de fissures doit-on avoir ? (1 fois tous les 7 points perdus)
        int targetCrackCount = Mathf.Clamp((maxLife - Mathf.RoundToInt(currentLife)) / Mathf.Max(crackHPStep, 1), 0, MAX_CRACKS);

        // 2. Synchronise la liste de seeds (armature générée en code)
        bool changed = false;
        // Fresh seeds are added, or the newest ones dropped, until the list matches the target, so
        // healing removes the most recent cracks first.
        while (_crackSeeds.Count < targetCrackCount)
        {
            _crackSeeds.Add(Random.Range(0f, 1f));
            changed = true;
        }
        while (_crackSeeds.Count > targetCrackCount)
        {
            _crackSeeds.RemoveAt(_crackSeeds.Count - 1);
            changed = true;
        }
        // 3. Pushe les seeds uniquement quand le nombre change (pas à chaque frame)
        if (changed) PushSeedsToMaterial();

        // 4. Calcule le "HP visuel" : pas linéaire, juste pour révéler le noise progressivement
        //    sans changer sa taille (contrairement à avant où _HP écrasait le radius)
        float targetHP01 = currentLife / maxLife;
        // MoveTowards limits the change to crackRevealSpeed per second. The target is computed
        // with float division because currentLife is a float.
        _crackDisplayHP = Mathf.MoveTowards(_crackDisplayHP, targetHP01, crackRevealSpeed * Time.deltaTime);
        crackPostMaterial.SetFloat("_HP", _crackDisplayHP);
    }

    /// <summary>
    /// This writes the count and all fifteen seed slots. Slots past the count are filled with 0, so
    /// removed cracks do not keep old seeds.
    /// </summary>
    private void PushSeedsToMaterial()
    {
        // Ne spam plus ce C# (60fps), fait ça uniquement quand le compte change
        crackPostMaterial.SetFloat("_CrackCount", _crackSeeds.Count);
        for (int i = 0; i < MAX_CRACKS; i++)
        {
            float seed = i < _crackSeeds.Count ? _crackSeeds[i] : 0f;
            crackPostMaterial.SetFloat(_seedPropNames[i], seed);
        }
    }

    /// <summary>
    /// Each change goes through the player's Cmd methods, so the bars react only on a later frame,
    /// once hp or oxygene actually change.
    /// </summary>
    private void HandleDebugInputs()
    {
        if (_actionLifeLose != null && _actionLifeLose.triggered) player.CmdLoseLife(lifeLoseAmount);
        if (_actionOxygenLose != null && _actionOxygenLose.triggered) player.CmdLoseOxygen(oxygenLoseAmount);
        if (_actionLifeGain != null && _actionLifeGain.triggered) player.CmdGainLife(lifeLoseAmount);
        if (_actionOxygenGain != null && _actionOxygenGain.triggered) player.CmdGainOxygen(oxygenLoseAmount);
    }

    /// <summary>
    /// Any life change raises the bar, and a drop also starts the regen delay and the red bar's
    /// wait. The method then issues auto-regen commands, drives the water overlay and stores the
    /// fill targets, and finally saves the values for the next frame.
    /// </summary>
    private void HandleBars()
    {
        float currentLife = player.hp;
        float currentO2 = player.oxygene;

        // 🔴 ON UTILISE LA NOUVELLE MÉTHODE QUI CONNECTE LES SHADERS ET LE HP
        UpdateCrackVisuals(currentLife);

        // Détection des changements
        if (currentLife != _prevLife)
        {
            // The hide countdown restarts on every change, up or down.
            ShowHealth();
            _healthHideTimer = hideDelay;
            // Only a drop restarts the delay, so life regen keeps ticking as it rises: 5 HP a tick.
            if (currentLife < _prevLife)
            {
                _lifeRegenTimer = regenDelay;
                _regenLifeTickTimer = 0f;
            }

            if (currentLife < _prevLife)
            {
                _redBarTimer = 0f;
                _redBarWaiting = true;
                _redFillTarget = Mathf.Clamp01(currentLife / maxLife);
            }
            else
            {
                // Healing moves the red target with no wait, so the red bar does not lag behind
                // the green one while life rises.
                _redFillTarget = Mathf.Clamp01(currentLife / maxLife);
                _redBarWaiting = false;
            }
        }

        // Auto-regen vie
        if (currentLife < maxLife)
        {
            // Regen only sends commands, and the rise appears later through player.hp. With the
            // defaults, 3 s after the last hit, 5 life is requested every 0.1 s until hp reaches
            // maxLife.
            _lifeRegenTimer -= Time.deltaTime;
            if (_lifeRegenTimer <= 0f)
            {
                _regenLifeTickTimer -= Time.deltaTime;
                if (_regenLifeTickTimer <= 0f)
                {
                    player.CmdGainLife(5);
                    _regenLifeTickTimer = regenTickRate;
                }
            }
        }

        // Gestion vie cachée/montrée
        if (_healthVisible)
        {
            // The bar counts down toward hiding only once life is full. Any frame below max holds
            // the timer at hideDelay, so the bar stays raised while regen runs.
            if (currentLife >= maxLife)
            {
                _healthHideTimer -= Time.deltaTime;
                if (_healthHideTimer <= 0f) HideHealth();
            }
            else
            {
                _healthHideTimer = hideDelay;
            }
        }

        // Auto-regen oxygène
        if (currentO2 != _prevO2 && currentO2 < _prevO2)
        {
            // Only a drop in oxygen restarts its delay, so gains from regen leave the countdown
            // running.
            _o2RegenTimer = regenDelay;
            _regenTickTimer = 0f;
        }

        if (currentO2 < maxO2)
        {
            _o2RegenTimer -= Time.deltaTime;
            if (_o2RegenTimer <= 0f)
            {
                _regenTickTimer -= Time.deltaTime;
                if (_regenTickTimer <= 0f)
                {
                    // Oxygen regen adds 1 per tick, which is 10 per second at the default tick
                    // rate, starting regenDelay seconds after the last loss.
                    player.CmdGainOxygen(1);
                    _regenTickTimer = regenTickRate;
                }
            }
        }

        float o2Normalized = Mathf.Clamp01(currentO2 / maxO2);
        float targetO2;
        // Without water, the overlay is driven back to 100, which is full oxygen. With water, it
        // follows the player's oxygen on a 0–100 scale.
        if (!_oxygenWaterActive)
        {
            targetO2 = 100f;
        }
        else
        {
            targetO2 = o2Normalized * 100f;
        }

        // ✅ Vitesse spécifique à l'eau — lente intentionnellement (inondation progressive)
        float fadeSpeed = _oxygenWaterActive ? 4f : 20f;
        // Water fills at 4 points per second and drains at 20. Starting from 100, a player at 50
        // oxygen sees the overlay reach 50 after 12.5 s, and resurfacing clears that in 2.5 s.
        _currentO2Visual = Mathf.MoveTowards(_currentO2Visual, targetO2, fadeSpeed * Time.deltaTime);
        OxygenWaterFeature.Instance?.SetO2(_currentO2Visual);

        _healthFillTarget = Mathf.Clamp01(currentLife / maxLife);
        _oxygenFillTarget = Mathf.Clamp01(currentO2 / maxO2);
        _prevLife = currentLife;
        _prevO2 = currentO2;
    }

    private void HandleInputToggles()
    {
        // WasPressedThisFrame fires once per press, so holding the key does not flip the popup
        // every frame.
        if (_actionQuestFollow != null && _actionQuestFollow.WasPressedThisFrame())
            ToggleQuestPopup();
    }

    // ─────────────────────────────────────────────────────────────────────────
    // API publique
    // ─────────────────────────────────────────────────────────────────────────

    public void ShowHealth()
    {
        _healthVisible = true;
        // This only sets the target, and ApplySlide moves the bar over the next frames.
        _healthTargetPos = _healthShowPos;
    }


    public void HideHealth()
    {
        _healthVisible = false;
        _healthTargetPos = _healthHidePos;
    }

    public void ShowQuestPopup()
    {
        // The QuestUI event is raised first. Opening the popup then closes the inventory and build
        // menu, frees the cursor and marks the player as in a menu.
        GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.QuestUI);
        // Ferme les autres panels
        if (inventoryRoot != null) inventoryRoot.gameObject.SetActive(false);
        if (buildRoot != null) buildRoot.gameObject.SetActive(false);

        _questVisible = true;
        _questTargetPos = _questShowPos;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        player.inMenu = true;
        questsInfoImage.gameObject.SetActive(false);
    }



    public void HideQuestPopup()
    {
        // The offset is recomputed from the current width, so the popup hides fully even if its
        // size changed.
        if (questPopupRoot != null)
            questHideOffsetX = -(questPopupRoot.rect.width + 20f);

        _questVisible = false;
        _questTargetPos = _questShowPos + new Vector2(questHideOffsetX, 0f);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        player.inMenu = false;
        questsInfoImage.gameObject.SetActive(true);
    }

    public void ToggleQuestPopup()
    {
        if (_questVisible) HideQuestPopup();
        else ShowQuestPopup();
    }

    public void SetTrackedQuest(string title, string objective)
    {
        // The quest popup opens through ShowQuestPopup, with the same effects on the other panels
        // and the cursor.
        ShowQuestPopup();
    }

    public void ShowQuestInv()
    {
        if (questInv == null) return;
        _questInvVisible = true;
        // The quest inventory jumps between positions with no slide, and does not touch the cursor
        // or inMenu.
        questInv.anchoredPosition = _questInvShowPos;
    }

    public void HideQuestInv()
    {
        if (questInv == null) return;
        _questInvVisible = false;
        questInv.anchoredPosition = _questInvShowPos + new Vector2(questInvHideOffsetX, 0f);
    }

    public void ToggleQuestInv()
    {
        if (_questInvVisible) HideQuestInv();
        else ShowQuestInv();
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Inventaire joueur (plus de slide, juste on/off)
    // ─────────────────────────────────────────────────────────────────────────

    public void ShowInventory()
    {
        // The panel is shown directly, without the activate-deactivate sequence that
        // ToggleInventory uses and without closing other panels.
        if (inventoryRoot != null) inventoryRoot.gameObject.SetActive(true);
    }

    public void HideInventory()
    {
        if (inventoryRoot != null) inventoryRoot.gameObject.SetActive(false);
    }

    public void ToggleInventory()
    {
        // The InventaireUI event is raised on every call, whether opening or closing.
        GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.InventaireUI);

        if (inventoryRoot != null)
        {
            if (!inventoryRoot.gameObject.activeSelf)
            {
                // Ferme le build menu
                if (buildRoot != null) buildRoot.gameObject.SetActive(false);
                // without coroutine, it wont work i have no idea why
                // Ferme la quest popup aussi (elle utilise la barre de vie)
                if (_questVisible) HideQuestPopup();
                // Opening goes through OpenInventoryCoroutine, while closing deactivates at once.
                // This method does not change the cursor or inMenu.
                StartCoroutine(OpenInventoryCoroutine());
            }
            else
            {
                inventoryRoot.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// This runs first in Update. While the build menu is active, an open inventory is closed, so
    /// it does not stay open past the next frame.
    /// </summary>
    private void HandleBuildMutex()
    {
        if (buildRoot == null) return;
        if (!buildRoot.gameObject.activeSelf) return;

        // Si l'inventaire est ouvert pendant que le build menu est actif, on ferme l'inventaire
        if (inventoryRoot != null && inventoryRoot.gameObject.activeSelf)
        {
            inventoryRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The panel is activated, deactivated at the end of the frame, then activated again at the end
    /// of the next one, so it ends active about two frames after the call.
    /// </summary>
    private System.Collections.IEnumerator OpenInventoryCoroutine()
    {
        inventoryRoot.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        inventoryRoot.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        inventoryRoot.gameObject.SetActive(true);
    }



    public void ForceShowHealth(float duration = 3f)
    {
        ShowHealth();
        // The countdown runs only while life is full, and any later life change resets it to
        // hideDelay.
        _healthHideTimer = duration;
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Build Menu (on/off)
    // ─────────────────────────────────────────────────────────────────────────

    public void ToggleBuildMenu()
    {
        if (buildRoot == null) return;

        // Opening closes the inventory and the quest popup first. HideQuestPopup relocks the
        // cursor, so the unlock below has to come after it.
        if (!buildRoot.gameObject.activeSelf)
        {
            if (inventoryRoot != null) inventoryRoot.gameObject.SetActive(false);
            if (_questVisible) HideQuestPopup();
            // overkill but work nnn (werkt )
            StartCoroutine(OpenBuildMenuCoroutine());
            // quand le juje va dans le build menu reapparate le souris
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            player.inMenu = true;

        }
        else
        {
            // namor le souris quand il a fini de bluid
            buildRoot.gameObject.SetActive(false);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            player.inMenu = false;
        }
    }

    /// <summary>
    /// This uses the same activate-deactivate-activate sequence as OpenInventoryCoroutine, but for
    /// the build menu.
    /// </summary>
    private System.Collections.IEnumerator OpenBuildMenuCoroutine()
    {
        buildRoot.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        buildRoot.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        buildRoot.gameObject.SetActive(true);
    }


}
