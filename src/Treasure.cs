/*
 * Makes a collectible treasure that any client can use, with all state decided on the server.
 * Interact picks a respawn delay, makes every client dissolve the treasure, raises the gold events
 * and starts a timer. The server advances that timer in Update, and once it passes the delay the
 * flag is reset and every client gets the collider and visuals back.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Treasure : NetworkBehaviour, IInteractable
{
    [Header("Config")] 
    [SerializeField] private int minRespawnTimeSeconds;
    
    [SerializeField] private int maxRespawnTimeSeconds;
    
    private int respawnTimeSeconds;
    
    [SerializeField] public int goldGained;

    [SyncVar]
    private bool isRespawn = true;
    
    private float timeBeforeRespawn = 0f;
    
    [Command(requiresAuthority = false)]
    public void Interact(Player player)
    {
        GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.Treasure);
        // Unity's integer Random.Range excludes its maximum, hence the +1: a range of 30 to 60 can
        // yield 60.
        respawnTimeSeconds = Random.Range(minRespawnTimeSeconds, maxRespawnTimeSeconds+1);
        CmdDestroy();
        CollectCoin();
    }

    [ClientRpc]
    public void CmdDestroy()
    {
        StartCoroutine(SetInvisible());
    }

    public IEnumerator SetInvisible(float duration = 1f)
    {
        GetComponentInChildren<BoxCollider>().enabled = false;
    
        foreach (var o in GetComponentsInChildren<Outline>(true))
        {
            o.enabled = false;
        }
    
        var interactionLabel = GetComponentInChildren<InteractionLabel>(true);
        if (interactionLabel != null)
        {
            interactionLabel.gameObject.SetActive(false);
        }
    
    
        var renderers = GetComponentsInChildren<Renderer>();
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Rises from 0 to 1 over the duration; with one second and 0.25 seconds elapsed the
            // shader gets 0.25, and Lerp clamps the last frame at 1.
            float dissolveAmount = Mathf.Lerp(0f, 1f, elapsed / duration);
            
            foreach (var rend in renderers)
            {
                // Reading materials gives this renderer its own material instances, so the
                // dissolve affects only this treasure.
                foreach (var mat in rend.materials)
                {
                    mat.SetFloat("_Dissolve", dissolveAmount);
                }
            }
            yield return null;
        }
    }
    
    public void LongInteract(Player player) { }

    private void CollectCoin()
    {
        GameEventsManager.instance.goldEvents.GoldGained(goldGained);
        GameEventsManager.instance.miscEvents.CoinCollected(goldGained, gameObject.name);

        startRespawn();
    }

    // Runs on the server from Interact, where a command wouldn't run without a client.
    [Server]
    private void startRespawn()
    {
        isRespawn = false;
        timeBeforeRespawn = 0f;
    }
    
    private void Update()
    {
        // Only the server counts down; clients just follow the Rpc calls.
        if (isServer == false)
            return;
        
        if(!isRespawn)
            Respawn();
    }

    private void Respawn()
    {
        timeBeforeRespawn += Time.deltaTime;
        if (timeBeforeRespawn > respawnTimeSeconds)
        {
            // The server's state, set here once; the clients only show the treasure again.
            isRespawn = true;
            RespawnTreasure();
        }
    }

    [ClientRpc]
    public void RespawnTreasure()
    {
        gameObject.GetComponentInChildren<BoxCollider>().enabled = true;
    
        foreach (var rend in GetComponentsInChildren<Renderer>())
        {
            foreach (var mat in rend.materials)
            {
                mat.SetFloat("_Dissolve", 0f);
            }
        }
    }
}
