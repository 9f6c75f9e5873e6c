/*
 * Runs the rotating-needle skill check. ForceSkillCheck picks a random difficulty, places a
 * success arc on the wheel and starts a countdown; Update then turns the needle and tests each
 * Space press or left click against the arc. Hits and misses go to ProgressionManager,
 * AudioManager and SkillCheckUI, and a hit also moves the arc and speeds the needle up. A check
 * ends on timer expiry, raising OnSkillCheckTimerFailed, or on progression completion, raising
 * OnSkillCheckCompleted.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SkillCheckManager : MonoBehaviour
{
    public static SkillCheckManager Instance { get; private set; }

    [Header("Références ScriptableObject")]
    [SerializeField] private SkillCheckData data;

    [Header("UI - Roue")]
    [SerializeField] private RectTransform needleTransform;
    [SerializeField] private RectTransform successZoneTransform;
    [SerializeField] private RectTransform greatZoneTransform;

    [SerializeField] private GameObject skillCheckRoot;

    [Header("Feedback visuel")]
    [SerializeField] private Animator feedbackAnimator;

    /// <summary>
    /// _isActive gates the per-frame loop and input; skillCheckActive is the public flag behind
    /// IsSkillCheckActive and can also be raised by SetIsSkillCheckActive without starting a check.
    /// </summary>
    private bool _isActive;
    private float _needleAngle;
    private float _successZoneStart;
    private float _currentSpeed;
    private float _currentZoneSize;
    private float _timeRemaining;
    private float _maxDuration;
    public bool skillCheckActive;
    // Difficulté cyclée aléatoirement : 0=Facile, 1=Moyen, 2=Difficile, 3=TrèsDifficile
    private enum Difficulty { Easy, Medium, Hard, VeryHard }
    private Difficulty _currentDifficulty;
    public bool IsSkillCheckActive => skillCheckActive;

    // ===== EVENT TIMER FAIL =====
    public event Action OnSkillCheckTimerFailed;

    // ===== EVENT COMPLETED (player finished bar) =====
    public event Action OnSkillCheckCompleted;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        skillCheckRoot.SetActive(false);

        // Subscribe to centralized progression completion event
        ProgressionManager.Instance.OnTaskCompleted += OnTaskCompleted;
    }

    private void Update()
    {
        if (!_isActive) return;

        _timeRemaining -= Time.deltaTime;
        // Fraction of the starting time left, from 1 down; it can dip below 0 on the frame the
        // timer expires.
        var timerProgress = _timeRemaining / _maxDuration;

        SkillCheckUI.Instance?.UpdateTimer(timerProgress);

        // ===== TIMER EXPIRED → NE PLUS RESTART =====
        if (_timeRemaining <= 0f)
        {
            TimerFail();
            return;
        }

        // Rotation
        _needleAngle = (_needleAngle + _currentSpeed * Time.deltaTime) % 360f;
        needleTransform.localRotation = Quaternion.Euler(0f, 0f, -_needleAngle);

        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
            EvaluateInput();
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            EvaluateInput();
    }

    private void OnTaskCompleted()
    {
        _isActive = false;
        skillCheckActive = false;
        skillCheckRoot.SetActive(false);

        // Notifier Player lui-même
        OnSkillCheckCompleted?.Invoke();
    }

    // ===== TIMER FAIL INTERNAL =====
    private void TimerFail()
    {
        // Timer expiry does not call RegisterFail, so streak and progress are left as they are.
        _isActive = false;
        skillCheckActive = false;
        skillCheckRoot.SetActive(false);

        AudioManager.Instance?.PlayFail();
        SkillCheckUI.Instance?.ShowFeedback("Trop lent!", SkillCheckUI.FeedbackType.Fail);

        // Player restart le cycle
        OnSkillCheckTimerFailed?.Invoke();
    }

    public void SetIsSkillCheckActive()
    {
        skillCheckActive = true;
    }

    // ── Spawn d'un nouveau skill check ───────────────────────
    private void TriggerSkillCheck()
    {
        // The int overload of Random.Range excludes its upper bound, giving 0 to 3, one value per
        // Difficulty member.
        _currentDifficulty = (Difficulty)UnityEngine.Random.Range(0, 4);

        // Timer par difficulté (secondes)
        switch (_currentDifficulty)
        {
            case Difficulty.Easy:
                _currentSpeed = 180f;
                _currentZoneSize = 45f;
                _timeRemaining = 15f;
                break;
            case Difficulty.Medium:
                _currentSpeed = 220f;
                _currentZoneSize = 35f;
                _timeRemaining = 12f;
                break;
            case Difficulty.Hard:
                _currentSpeed = 270f;
                _currentZoneSize = 25f;
                _timeRemaining = 10f;
                break;
            case Difficulty.VeryHard:
                _currentSpeed = 330f;
                _currentZoneSize = 15f;
                _timeRemaining = 8f;
                break;
        }

        _maxDuration = _timeRemaining;

        // Reset progression
        ProgressionManager.Instance?.ResetProgress();
        SkillCheckUI.Instance?.ResetUI();

        // Keeps the arc between 10 and 350 degrees, so it does not wrap at spawn and does not
        // cover the needle's 0 start; Easy (45 degrees) gives a start from 10 to 305.
        _successZoneStart = UnityEngine.Random.Range(10f, 350f - _currentZoneSize);
        _needleAngle = 0f;

        ApplyZoneVisuals();


        skillCheckRoot.SetActive(true);
        _isActive = true;
        skillCheckActive = true;
        AudioManager.Instance?.PlayAppear();
    }

    public void StopSkillChecks()
    {
        _isActive = false;
        skillCheckActive = false;
        skillCheckRoot.SetActive(false);
    }

    private void EvaluateInput()
    {
        if (!_isActive) return;

        bool inSuccess = IsAngleInZone(_needleAngle, _successZoneStart, _currentZoneSize);
        if (!inSuccess)
        {
            // A miss costs one second and slows the needle by 30 degrees per second, floored at
            // 50: 180 drops to 150.
            _timeRemaining -= 1f;
            _currentSpeed = Mathf.Max(50f, _currentSpeed - 30f); // rotation plus lente
            ProgressionManager.Instance?.RegisterFail();
            AudioManager.Instance?.PlayFail();
            SkillCheckUI.Instance?.ShowFeedback("Fail!", SkillCheckUI.FeedbackType.Fail);
            return;
        }

        // Vérification zone Great
        float greatStart = _successZoneStart + (_currentZoneSize - data.greatZoneSize) * 0.5f;
        bool inGreat = IsAngleInZone(_needleAngle, greatStart, data.greatZoneSize);

        // The zone moves only on a hit, so after a miss the player retries the same arc at a lower
        // speed.
        _currentSpeed += inGreat ? 25f : 15f; // accélération plus progressive
        _successZoneStart = UnityEngine.Random.Range(10f, 350f - _currentZoneSize);
        ApplyZoneVisuals();

        if (inGreat)
        {
            ProgressionManager.Instance?.RegisterSuccess(isGreat: true);
            AudioManager.Instance?.PlayGreat();
            SkillCheckUI.Instance?.ShowFeedback("Great!", SkillCheckUI.FeedbackType.Great);
        }
        else
        {
            ProgressionManager.Instance?.RegisterSuccess(isGreat: false);
            AudioManager.Instance?.PlaySuccess();
            SkillCheckUI.Instance?.ShowFeedback("Good!", SkillCheckUI.FeedbackType.Good);
        }
    }

    /// <summary>
    /// Bounds are inclusive; an arc passing 360 is split, e.g. start 340 and size 30 give end 370,
    /// so angles from 340 up or up to 10 count.
    /// </summary>
    private static bool IsAngleInZone(float angle, float zoneStart, float zoneSize)
    {
        float zoneEnd = zoneStart + zoneSize;
        if (zoneEnd <= 360f)
            return angle >= zoneStart && angle <= zoneEnd;
        else
            return angle >= zoneStart || angle <= (zoneEnd - 360f);
    }

    /// <summary>
    /// Sizes each arc with Image.fillAmount as a fraction of a circle (45 degrees gives 0.125) and
    /// rotates it by its negated start; the Great start uses the same offset as EvaluateInput, so
    /// drawing and hit test agree.
    /// </summary>
    private void ApplyZoneVisuals()
    {
        Image successImage = successZoneTransform.GetComponent<Image>();

        if (successImage != null)
            successImage.fillAmount = _currentZoneSize / 360f;

        successZoneTransform.localRotation = Quaternion.Euler(0f, 0f, -_successZoneStart);

        // Zone Great : centrée dans la zone de succès
        float greatStart = _successZoneStart + (_currentZoneSize - data.greatZoneSize) * 0.5f;
        Image greatImage = greatZoneTransform.GetComponent<Image>();

        if (greatImage != null)
            greatImage.fillAmount = data.greatZoneSize / 360f;

        greatZoneTransform.localRotation = Quaternion.Euler(0f, 0f, -greatStart);
    }

    /// <summary>
    /// The only route in this class to TriggerSkillCheck; ignored while a check runs, so its timer
    /// and zone are not replaced.
    /// </summary>
    public void ForceSkillCheck()
    {
        if (_isActive) return;
        TriggerSkillCheck();
    }

    private void OnDestroy()
    {
    }
}
