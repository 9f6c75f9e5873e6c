/*
 * Inspector-editable asset of tuning numbers for skill checks; ProgressionManager reads its
 * progress and score values, and SkillCheckManager reads the Great zone size, each through its own
 * serialized reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkillCheckData", menuName = "SkillCheck/SkillCheckData")]
public class SkillCheckData : ScriptableObject
{
    [Header("Rotation")]
    [Tooltip("Vitesse de base de l'aiguille (degrés/sec)")]
    public float baseRotationSpeed = 180f;
    [Tooltip("Multiplicateur de vitesse par palier de difficulté")]
    public float speedIncreasePerLevel = 20f;

    [Header("Zone de succès")]
    [Tooltip("Taille de la zone de succès en degrés (base)")]
    public float baseSuccessZoneSize = 45f;
    [Tooltip("Réduction de la zone par palier de difficulté")]
    public float zoneShrinkPerLevel = 4f;
    [Tooltip("Taille minimale de la zone (jamais en dessous)")]
    public float minSuccessZoneSize = 12f;

    /// <summary>
    /// The Great arc is centred inside the success zone by half the size difference: a 45-degree
    /// zone with a 10-degree Great starts the Great 17.5 degrees in.
    /// </summary>
    [Header("Zone Great (bonus)")]
    [Tooltip("Taille de la sous-zone 'Great' (centrée dans la zone de succès)")]
    public float greatZoneSize = 10f;

    /// <summary>
    /// From an empty bar with no misses, nine plain successes fill it: eight give 0.96, nine give
    /// 1.08, which is clamped to 1.
    /// </summary>
    [Header("Progression")]
    [Tooltip("Remplissage de la barre par skill check réussi (0-1)")]
    public float progressPerSuccess = 0.12f;
    [Tooltip("Remplissage bonus pour un 'Great'")]
    public float progressBonusGreat = 0.05f;
    [Tooltip("Penalité sur la barre en cas d'échec (0-1)")]
    public float progressPenaltyFail = 0.08f;

    [Header("Streak & Score")]
    [Tooltip("Bonus de score par streak successif")]
    public int scorePerSuccess = 100;
    /// <summary>
    /// Applied to base points plus streak bonus, then rounded to an int by ProgressionManager.
    /// </summary>
    [Tooltip("Multiplicateur de score pour un 'Great'")]
    public float greatScoreMultiplier = 1.5f;
    [Tooltip("Score bonus par streak (ex: x streak = +streak*streakBonus)")]
    public int streakBonus = 25;

    [Header("Skill Check Spawn")]
    [Tooltip("Intervalle minimum entre deux skill checks (secondes)")]
    public float minSpawnInterval = 1.5f;
    [Tooltip("Intervalle maximum entre deux skill checks (secondes)")]
    public float maxSpawnInterval = 3.5f;
}
