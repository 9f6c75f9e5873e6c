using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A scene-persistent singleton HUD for skill checks. It shows progress, a circular timer, score,
/// streak and level, plus a floating feedback message. It subscribes to ProgressionManager events
/// one frame after being enabled, pulls current values once, and unsubscribes when disabled.
/// Feedback plays as a single coroutine that rises and fades the text; a new message replaces the
/// running one.
/// </summary>
public class SkillCheckUI : MonoBehaviour
{
    // Progress bar
    [Header("Barre de progression")]
    [SerializeField] private Slider     progressSlider;
    [SerializeField] private Image      progressFill;
    [SerializeField] private TMP_Text   progressPercentText;

    // Timer arrondi
    [Header("Timer")]
    [SerializeField] private Image timerArc;

    // Score
    [Header("Score & Streak")]
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private TMP_Text streakText;
    [SerializeField] private TMP_Text levelText;

    // Feedback texte flottant
    [Header("Feedback texte flottant")]
    [SerializeField] private TMP_Text   feedbackText;
    [SerializeField] private float      feedbackDuration = 0.8f;

    // Couleurs
    [Header("Couleurs feedback")]
    [SerializeField] private Color colorSuccess = new Color(0.2f, 0.9f, 0.2f);
    [SerializeField] private Color colorGreat   = new Color(1f, 0.8f, 0f);
    [SerializeField] private Color colorFail    = new Color(0.9f, 0.1f, 0.1f);

    public static SkillCheckUI Instance { get; private set; }
    private Coroutine _feedbackCoroutine;
    // Where the feedback text rests, taken before its first rise.
    private Vector3? _feedbackRestPosition;

    void Awake()
    {
        // A duplicate destroys its whole GameObject, so only the first instance survives scene
        // loads.
        if (Instance != null && Instance != this)
        { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDisable()
    {
        // Désabonner si le manager existe encore
        if (ProgressionManager.Instance == null) return;

        // Removing handlers that were never added does nothing, so this is harmless if the
        // coroutine never ran.
        ProgressionManager.Instance.OnProgressChanged -= UpdateProgress;
        ProgressionManager.Instance.OnScoreChanged    -= UpdateScore;
        ProgressionManager.Instance.OnStreakChanged   -= UpdateStreak;
        ProgressionManager.Instance.OnLevelChanged   -= UpdateLevel;
    }

    void OnEnable()
    {
        // If the object is disabled within that frame, Unity stops the coroutine, so no
        // subscription is made.
        StartCoroutine(SubscribeNextFrame());
    }

    private System.Collections.IEnumerator SubscribeNextFrame()
    {
        // Attend une frame pour que ProgressionManager ait fait son Awake
        yield return null;

        // With no manager, the HUD keeps whatever values it last displayed.
        if (ProgressionManager.Instance == null) yield break;

        ProgressionManager.Instance.OnProgressChanged += UpdateProgress;
        ProgressionManager.Instance.OnScoreChanged    += UpdateScore;
        ProgressionManager.Instance.OnStreakChanged   += UpdateStreak;
        ProgressionManager.Instance.OnLevelChanged    += UpdateLevel;

        if (feedbackText) feedbackText.gameObject.SetActive(false);
        // Events report only later changes, so current values are pulled once here.
        RefreshAll();
    }

    public void UpdateTimer(float normalizedValue)
    {
        // normalizedValue: 1 = full → timer part, 0 = vide → timer expire
        if (timerArc) timerArc.fillAmount = normalizedValue;
    }

    private void UpdateProgress(float value)
    {
        if (progressSlider) progressSlider.value = value;
        if (progressFill)   progressFill.fillAmount = value;
        // Expects a 0–1 value; 0.456 shows as 46%.
        if (progressPercentText) progressPercentText.text = $"{Mathf.RoundToInt(value * 100)}%";
    }

    private void UpdateScore(int score)
    {
        // N0 adds thousands separators for the current culture, with no decimals.
        if (scoreText) scoreText.text = $"Score\n{score:N0}";
    }

    private void UpdateStreak(int streak)
    {
        // A streak of 0 or 1 clears the text; 3 shows "x3 Streak!".
        if (streakText)
            streakText.text = streak > 1 ? $"x{streak} Streak!" : "";
    }

    private void UpdateLevel(int level)
    {
        // Levels are zero-based internally, so 0 displays as Level 1.
        if (levelText) levelText.text = $"Level {level + 1}";
    }

    // Feedback
    public enum FeedbackType { Good, Great, Fail }

    public void ShowFeedback(string message, FeedbackType type)
    {
        // Starting a coroutine on an inactive object fails in Unity, so the feedback is skipped
        // instead.
        if (!feedbackText || !gameObject.activeInHierarchy) return;
        if (_feedbackCoroutine != null) StopCoroutine(_feedbackCoroutine);
        _feedbackCoroutine = StartCoroutine(FeedbackRoutine(message, type));
    }

    private System.Collections.IEnumerator FeedbackRoutine(string message, FeedbackType type)
    {
        feedbackText.text  = message;
        feedbackText.color = type switch
        {
            FeedbackType.Great => colorGreat,
            FeedbackType.Fail  => colorFail,
            _                  => colorSuccess,
        };
        feedbackText.gameObject.SetActive(true);

        float elapsed = 0f;
        // A feedback cut short leaves the text raised, so each one rises from the rest position.
        Vector3 startPos = _feedbackRestPosition ??= feedbackText.rectTransform.anchoredPosition3D;
        while (elapsed < feedbackDuration)
        {
            elapsed += Time.deltaTime;
            // With a duration of 0.8, at 0.4 s, t is 0.5, so the text has risen 25 units and is at
            // half opacity.
            float t = elapsed / feedbackDuration;
            // Monte et s'efface
            feedbackText.rectTransform.anchoredPosition =
                startPos + Vector3.up * (50f * t);
            Color c = feedbackText.color;
            c.a = 1f - t;
            feedbackText.color = c;
            yield return null;
        }
        feedbackText.gameObject.SetActive(false);
        // Putting the text back at its rest position means the next feedback starts from the same
        // place.
        feedbackText.rectTransform.anchoredPosition = startPos;
    }

    // Reset
    private void RefreshAll()
    {
        if (ProgressionManager.Instance == null) return;
        UpdateProgress(ProgressionManager.Instance.Progress);
        UpdateScore(ProgressionManager.Instance.Score);
        UpdateStreak(ProgressionManager.Instance.Streak);
        UpdateLevel(ProgressionManager.Instance.DifficultyLevel);
    }

    /// <summary>
    /// This only resets the display; ProgressionManager keeps its own values.
    /// </summary>
    public void ResetUI()
    {
        UpdateProgress(0f);
        UpdateScore(0);
        UpdateStreak(0);
        UpdateLevel(0);
    }
}
