/*
 * Holds the running state of a skill check session: a 0-1 progress bar, a score, a streak and a
 * difficulty level derived from the success count. Callers report each hit or miss through
 * RegisterSuccess or RegisterFail, and every change is pushed out through the events. When
 * progress reaches 1, it raises OnTaskCompleted, plays the completion cue and stops the
 * SkillCheckManager.
 */
using System;
using UnityEngine;

public class ProgressionManager : MonoBehaviour
{
    public static ProgressionManager Instance { get; private set; }

    [SerializeField] private SkillCheckData data;
    [SerializeField] private int successesPerDifficultyLevel = 5;

    private int _totalSuccesses;

    // Events pour réactions externes (UI, objectif complété...)
    public event Action<float> OnProgressChanged;     // 0-1
    public event Action<int> OnScoreChanged;
    public event Action<int> OnStreakChanged;
    public event Action<int> OnLevelChanged;
    public event Action OnTaskCompleted;
    public event Action OnSuccessRegistered;          // pour matérialiser la réussite (flash, effet, etc.)
    public event Action OnFailRegistered;

    public float Progress { get; private set; }
    public int Score { get; private set; }
    public int Streak { get; private set; }
    public int DifficultyLevel { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    // ── API publique ──────────────────────────────────────────

    public void RegisterSuccess(bool isGreat)
    {
        // Streak is incremented before the score is computed, so the first hit of a run already
        // earns one streak bonus.
        _totalSuccesses++;
        Streak++;

        // Progression
        float delta = data.progressPerSuccess + (isGreat ? data.progressBonusGreat : 0f);
        SetProgress(Progress + delta);

        // Score
        int pts = data.scorePerSuccess + (Streak * data.streakBonus);
        // With the asset's default values and a streak of 2: 100 + 2*25 = 150 points, or 150*1.5 =
        // 225 for a Great.
        int final = isGreat ? Mathf.RoundToInt(pts * data.greatScoreMultiplier) : pts;
        AddScore(final);

        // Difficulté
        int newLevel = _totalSuccesses / successesPerDifficultyLevel;
        // Integer division gives whole levels: with 5 successes per level, totals 5 to 9 map to
        // level 1, and the event fires only when the level actually changes.
        if (newLevel != DifficultyLevel)
        {
            DifficultyLevel = newLevel;
            OnLevelChanged?.Invoke(DifficultyLevel);
        }

        OnStreakChanged?.Invoke(Streak);
        OnSuccessRegistered?.Invoke();

        // Checked after the other events, so listeners already have the final score and streak
        // when completion handlers run.
        if (Progress >= 1f)
            TriggerCompletion();
    }

    public void RegisterFail()
    {
        Streak = 0;
        // Max and the clamp in SetProgress keep the bar at 0 or above; a miss leaves score and
        // difficulty level untouched.
        SetProgress(Mathf.Max(0f, Progress - data.progressPenaltyFail));
        OnStreakChanged?.Invoke(Streak);
        OnFailRegistered?.Invoke();
    }

    // ── Privé ─────────────────────────────────────────────────

    private void SetProgress(float value)
    {
        Progress = Mathf.Clamp01(value);
        OnProgressChanged?.Invoke(Progress);
    }

    private void AddScore(int amount)
    {
        Score += amount;
        OnScoreChanged?.Invoke(Score);
    }

    private void TriggerCompletion()
    {
        Progress = 1f;
        OnTaskCompleted?.Invoke();
        AudioManager.Instance?.PlayCompletion();

        // Stoppe le manager
        SkillCheckManager.Instance?.StopSkillChecks();
    }

    // ── Utilitaires ───────────────────────────────────────────

    public void ResetProgress()
    {
        Progress = 0f;
        Score = 0;
        Streak = 0;
        DifficultyLevel = 0;
        _totalSuccesses = 0;
        OnProgressChanged?.Invoke(Progress);
        OnScoreChanged?.Invoke(Score);
        OnStreakChanged?.Invoke(Streak);
        OnLevelChanged?.Invoke(DifficultyLevel);
    }
}
