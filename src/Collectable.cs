/*
 * A pickup that any client can use without authority. The server ignores the request while the
 * pickup is hidden. Otherwise it raises a collectable event, draws a respawn delay, tells every
 * client to hide the model and hands the item to Inventory.instance. The synced isRespawn flag
 * marks availability. While it is false, the server's Update adds frame time until the delay
 * passes, then sets the flag back and has the clients show the model again.
 */
using Mirror;
using UnityEngine;

public class Collectable : NetworkBehaviour, IInteractable
{
    [Header("Config")]
    [SerializeField] private int minRespawnTimeSeconds;
    [SerializeField] private int maxRespawnTimeSeconds;
    private int respawnTimeSeconds;
    [SerializeField] private Item item;
    [SyncVar] private bool isRespawn = true;
    private float timeBeforeRespawn;
    private Transform model;

    void Start()
    {
        model = transform.Find("Model");
    }

    [Command(requiresAuthority = false)]
    public void Interact(Player player)
    {
        if (!isRespawn) return;
        isRespawn = false;
        timeBeforeRespawn = 0;

        GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.Collectable);
        // Random.Range with ints excludes its upper bound, so the +1 makes the maximum reachable:
        // min 30 and max 60 give 30 to 60 seconds.
        respawnTimeSeconds = Random.Range(minRespawnTimeSeconds, maxRespawnTimeSeconds+1);
        CmdDestroy();
        retrieveItem();
    }

    public string GetLabel(Player player)
    {
        return "Pick up";
    }

    void retrieveItem()
    {
        Inventory.instance.CmdAddItem(item);
        startRespawn();
    }

    [ClientRpc]
    public void CmdDestroy()
    {
        // Outlines and the label are searched among inactive children too, and all of it is
        // skipped when no child named Model was found.
        if (model != null)
        {
            foreach (Outline outline in GetComponentsInChildren<Outline>(true))
            {
                outline.enabled = false;
            }

            InteractionLabel label = GetComponentInChildren<InteractionLabel>(true);
            if (label != null)
            {
                label.gameObject.SetActive(false);
            }

            model.gameObject.SetActive(false);
        }
    }

    public void LongInteract(Player player)
    {}

    [Command(requiresAuthority = false)]
    private void startRespawn()
    {
        isRespawn = false;
        timeBeforeRespawn = 0; // Start le timer server side
    }

    private void Update()
    {
        if (isServer && !isRespawn)
        {
            Respawn();
        }
    }

    void Respawn()
    {
        timeBeforeRespawn += Time.deltaTime;
        // Counts only on the server; with a 30 s delay the model returns on the first frame past
        // 30 s.
        if (timeBeforeRespawn > respawnTimeSeconds)
        {
            // The server's state, set here once; the clients only show the model again.
            isRespawn = true;
            RespawnTreasure();
        }
    }

    [ClientRpc]
    public void RespawnTreasure()
    {
        if (model != null)
        {
            model.gameObject.SetActive(true);
        }
    }
}
