using UnityEngine;

/// <summary>
/// Script d'exemple : pose des quêtes de test sur le tableau.
/// Attache ce script sur un GameObject de la scène et assigne tes QuestData ScriptableObjects.
/// </summary>
public class QuestSystemExample : MonoBehaviour
{
    [Header("Référence au tableau")]
    [SerializeField] private QuestBoardManager boardManager;

    [Header("Quêtes à poser au démarrage (glisser-déposer vos QuestData ScriptableObjects)")]
    [SerializeField] private QuestData[] questsToPlace;

    void Start()
    {
        // Falls back to the first QuestBoardManager in the scene when none is assigned.
        if (boardManager == null)
        {
            boardManager = FindFirstObjectByType<QuestBoardManager>();
            if (boardManager == null)
            {
                Debug.LogError("QuestBoardManager introuvable !");
                return;
            }
        }

        // Pose les quêtes de test
        foreach (var quest in questsToPlace)
        {
            if (quest != null)
                boardManager.PlaceQuest(quest);
        }
    }

    /// <summary>Appelable depuis un trigger de jeu.</summary>
    public void PlaceQuestFromAnywhere(QuestData questData)
    {
        // Does nothing if no board was found at Start or assigned; the quest is passed on without
        // a null check.
        if (boardManager != null)
            boardManager.PlaceQuest(questData);
    }
}
