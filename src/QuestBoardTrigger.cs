using UnityEngine;

/// <summary>
/// Trigger attaché au devant devant de la table.
/// Affiche une icône quand le joueur entre dans la zone et regarde la table.
/// </summary>
public class QuestBoardTrigger : MonoBehaviour
{
    [SerializeField] private GameObject interactHint;
    [Header("Interaction")]
    [SerializeField] private float      lookAngleThreshold = 60f; // Degrés

    private bool     playerInRange;
    private Transform playerTransform;
    private Camera    playerCamera;

    void Start()
    {
        playerCamera = Camera.main;
        if (interactHint != null) interactHint.SetActive(false);
    }

    void Update()
    {
        // The hint is hidden whenever the player is out of range.
        if (!playerInRange || playerCamera == null)
        {
            if (interactHint != null) interactHint.SetActive(false);
            return;
        }

        // Vérifie si le joueur regarde la table
        Vector3 toBoard = (transform.position - playerCamera.transform.position).normalized;
        float   angle   = Vector3.Angle(playerCamera.transform.forward, toBoard);

        // With the default of 60, the hint shows within a 120 degree cone around the camera's
        // forward.
        bool lookingAtBoard = angle < lookAngleThreshold;

        if (interactHint != null) interactHint.SetActive(lookingAtBoard);
    }

    void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged Player count; there is one shared in-range flag, so the first
        // Player to leave clears it for every player.
        if (other.CompareTag("Player"))
        {
            playerInRange  = true;
            playerTransform = other.transform;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInRange = false;
            playerTransform = null;
            if (interactHint != null) interactHint.SetActive(false);
        }
    }
}
