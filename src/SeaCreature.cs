/*
 * Base for networked sea creatures whose AI, damage and death run only on the server, while
 * clients just show effects. Each server frame, Update calls the subclass's DetectPlayer and then
 * UpdateBehavior. Subclasses use the shared helpers to find players and keep targets relative to
 * the wave surface. Damage arrives through a command that lowers the synced hp, sends hit effects
 * to clients and destroys the creature at zero.
 */
using UnityEngine;
using Mirror;

public abstract class SeaCreature : NetworkBehaviour
{
    [Header("References")]
    public WavesGenerator wavesGenerator;

    [Header("Detection")]
    [SerializeField] protected float detectionRadius = 20f;
    [SerializeField] protected float chaseRadius = 25f;

    [Header("Health")]
    [SerializeField] protected float maxHp = 100f;
    /// <summary>
    /// Synced from server to clients and filled to maxHp in OnStartServer.
    /// </summary>
    [SyncVar] protected float hp;

    [Header("VFX")]
    [SerializeField] protected GameObject attackVFXPrefab;
    [SerializeField] protected GameObject damageVFXPrefab;
    [SerializeField] protected float vfxHeightOffset = 2f;
    [SerializeField] protected float vfxLifetime = 3f;

    protected Transform player;
    protected bool isChasing;

    protected virtual void Start()
    {
        if (wavesGenerator == null)
            wavesGenerator = FindFirstObjectByType<WavesGenerator>();

        // Subclass setup runs on the server only, but every peer looks up the waves reference so
        // the water helpers work.
        if (!isServer) return;
        OnCreatureStart();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        hp = maxHp;
    }

    protected virtual void Update()
    {
        if (!isServer) return;
        DetectPlayer();
        UpdateBehavior();
    }

    /// <summary>
    /// Any client may call this; NaN, infinite or non-positive amounts are dropped.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdTakeDamage(float amount)
    {
        if (float.IsNaN(amount) || float.IsInfinity(amount) || amount <= 0f) return;
        // Blocks further hits once dead, so OnCreatureDeath runs at most once.
        if (hp <= 0) return;

        hp -= amount;
        PlayHitVFX(transform.position);

        if (hp <= 0)
        {
            OnCreatureDeath();
        }
    }

    protected virtual void OnCreatureDeath()
    {
        NetworkServer.Destroy(gameObject);
    }

    // ─── VFX ──────────────────────────────────────────
    [Server]
    protected void PlayHitVFX(Vector3 targetPosition)
    {
        Vector3 spawnPos = targetPosition + Vector3.up * vfxHeightOffset;

        if (attackVFXPrefab != null)
            RpcPlayVFX(spawnPos, true);

        if (damageVFXPrefab != null)
            RpcPlayVFX(spawnPos, false);
    }

    [ClientRpc]
    void RpcPlayVFX(Vector3 position, bool isAttackVFX)
    {
        GameObject prefab = isAttackVFX ? attackVFXPrefab : damageVFXPrefab;
        if (prefab == null) return;

        GameObject vfx = Instantiate(prefab, position, Quaternion.identity);
        Destroy(vfx, vfxLifetime);
    }

    [Server]
    protected Player FindClosestPlayer()
    {
        Player closest = null;
        float minDist = float.MaxValue;

        // Returns null when the server is inactive or no connection carries a Player.
        if (!NetworkServer.active) return null;
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values) 
        {
            if (conn == null || conn.identity == null) continue;
            if (conn.identity.GetComponent<Player>() == null) continue;
            var p = conn.identity.GetComponent<Player>();
            float dist = Vector3.Distance(transform.position, p.transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                closest = p;
            }
        }

        return closest;
    }

    protected float GetDistanceToPlayer(Transform playerTransform)
    {
        // MaxValue keeps a missing player outside any detection or chase radius.
        if (playerTransform == null) return float.MaxValue;
        return Vector3.Distance(transform.position, playerTransform.position);
    }

    protected bool IsPlayerUnderwater(Transform playerTransform)
    {
        if (playerTransform == null || wavesGenerator == null) return false;
        float seaLevel = wavesGenerator.GetWaterHeight(playerTransform.position);
        return playerTransform.position.y < seaLevel;
    }

    protected Vector3 ClampTargetUnderwater(Vector3 target, float offset = 2f)
    {
        if (wavesGenerator != null)
        {
            float seaLevel = wavesGenerator.GetWaterHeight(target);
            // Example: sea level 10 and offset 2 turn a target at y 9 into y 8, while y 5 stays as
            // it is.
            if (target.y > seaLevel - offset)
                target.y = seaLevel - offset;
        }
        return target;
    }

    protected Vector3 ClampToWater(Vector3 point, float minOffset, float maxOffset)
    {
        if (wavesGenerator == null) return point;

        float waterHeight = wavesGenerator.GetWaterHeight(point);
        float offset = Random.Range(maxOffset, minOffset);
        // The height follows the local wave surface plus a random offset taken from the two
        // bounds.
        point.y = waterHeight + offset;
        return point;
    }

    protected abstract void OnCreatureStart();
    protected abstract void DetectPlayer();
    protected abstract void UpdateBehavior();
    protected abstract void OnCreatureEnd();
}
