using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class FishingRod : ItemTool
{
    [Header("Line Settings")]
    private LineRenderer line;

    public LayerMask groundLayer;
    [SerializeField]
    private Transform spawnPosition;
    [SerializeField]
    private GameObject bobberPrefab;
    public float throwForce = 15f;
    public float maxDistance = 30f;
    public float returnSpeed = 25f;
    public float pullForce = 5f;

    public int lineSegments = 25;
    public float lineSag = 2f;
    public float lineHeightOffset = 0.1f;
    [Header("Return Settings")]
    public float returnTensionSpeed = 5f;
    
    private GameObject currentBobber;
    [SyncVar] private bool hasBeenThrown = false;
    [SyncVar] private bool horizontalStopped = false;

    [SyncVar] private bool isReturning = false;
    [SyncVar] private float currentSag;

    private Vector3 correctedDirection; // Direction corrigÃ©e pour tout le monde
    
    // Input System
    private InputAction actionAttack;
    
    public void Start()
    {
        line = GetComponent<LineRenderer>();
        line.positionCount = lineSegments;
        currentSag = lineSag;
        // A failed skill-check timer removes the owner's bobber and resets the rod, until the rod goes.
        if (isOwned)
            SkillCheckManager.Instance.OnSkillCheckTimerFailed += CmdDestroyBobber;
    }

    void OnDestroy()
    {
        if (SkillCheckManager.Instance != null)
            SkillCheckManager.Instance.OnSkillCheckTimerFailed -= CmdDestroyBobber;
    }
    
    public override void OnStartAuthority()
    {
        actionAttack = InputSystem.actions.FindAction("Attack");
    }

    private void Update()
    {
        // Aim is only recomputed before a cast; after throwing the last direction is kept.
        if (!hasBeenThrown)
        {
            Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            Vector3 targetPoint;
            // Excludes the Player layer so the aim ray does not stop on the holder's own body.
            LayerMask groundMask = ~LayerMask.GetMask("Player");
            if (Physics.Raycast(ray, out RaycastHit hit, 500f, groundMask))
            {
                targetPoint = hit.point; // Vise un point au sol
            }
            else
            {
                // With no hit, aim at a fixed point 500 units down the camera ray so the direction
                // stays defined.
                targetPoint = ray.origin + (ray.direction * 500f); // Vise au loin fixe
            }

            // Direction runs from the rod tip, not the camera, so the cast leaves the tip toward
            // what the crosshair covers.
            correctedDirection = (targetPoint - spawnPosition.position).normalized;
        }

        UpdateLine(); // ğŸŸ¢ **Met Ã  jour la ligne sur tous les clients**
        
        // ğŸŸ¢ Lancer ou Rembobiner (POURSUIVRE LA LIGNE aprÃ¨s lancer)
        if (base.isOwned && actionAttack.WasPressedThisFrame())
        {
            if (!hasBeenThrown)
            {
                // Only the owner sends throw or reel commands; other clients just draw the line
                // from synced state.
                CmdThrow(correctedDirection);
            }
            else if (!isReturning && !SkillCheckManager.Instance.IsSkillCheckActive) // ğŸŸ¢ **Bloque si un Skill Check est actif**
            {
                // Reeling is refused while a skill check runs, so the check cannot be bypassed by
                // pulling the line in.
                CmdStartReturn();
            }
        }

        // ğŸ”´ **VÃ©rifier la distance maximale**
        if (hasBeenThrown && !horizontalStopped && !isReturning)
        {
            // Runs once per cast: horizontalStopped stays set until RpcResetState clears it.
            CheckDistance();
        }
        
        UpdateLineTension();
    }

    public override void OnUnequip()
    {
        // Only the owner may send the command, and only when a bobber exists.
        if (base.isOwned && currentBobber != null)
        {
            CmdDestroyBobber();
        }
    }
    
    [Command]
    private void CmdThrow(Vector3 throwDirection)
    {
        // A second throw sent before the first one's broadcast came back keeps the bobber out.
        if (currentBobber != null) return;
        Debug.Log($"[SERVER] throwDirection reçu: {throwDirection}");
        Debug.Log($"[SERVER] throwForce: {throwForce}");

        currentSag = lineSag;
        currentBobber = Instantiate(bobberPrefab, spawnPosition.position, Quaternion.identity);
        // Spawned with the caster's connection as owner, which lets that client issue commands on
        // the bobber.
        NetworkServer.Spawn(currentBobber, connectionToClient);

        // VelocityChange sets speed directly regardless of the bobber's mass.
        currentBobber.GetComponent<Rigidbody>().AddForce(throwDirection * throwForce, ForceMode.VelocityChange);

        RpcThrow(currentBobber.GetComponent<NetworkIdentity>().netId, throwDirection, netId);
    }
    
    [ClientRpc]
    private void RpcThrow(uint bobberNetId, Vector3 throwDirection, uint ownerNetId)
    {
        if (NetworkClient.spawned.TryGetValue(bobberNetId, out NetworkIdentity identity))
        {
            currentBobber = identity.gameObject;
            // Set inside the RPC so every client, including ones without authority, switches to
            // the thrown state.
            hasBeenThrown = true;

            // RÃ©cupÃ¨re le joueur via son netId
            if (NetworkClient.spawned.TryGetValue(ownerNetId, out NetworkIdentity playerIdentity))
            {
                Collider playerCollider = playerIdentity.GetComponentInChildren<Collider>();
                Collider bobberCollider = currentBobber.GetComponent<Collider>();
                if (playerCollider != null && bobberCollider != null)
                {
                    // Keeps the bobber from colliding with the player who cast it.
                    Physics.IgnoreCollision(bobberCollider, playerCollider);
                }

                var bobber = currentBobber.GetComponent<Bobber>();
                if (bobber != null)
                {
                    bobber.SetPlayerTransform(playerIdentity.transform);
                }
            }
        }
    }
    
    [Command]
    private void CmdStartReturn()
    {
        // ğŸŸ¢ **ArrÃªte proprement la ligne sur le serveur et le client**
        RpcStartReturn();
        // The server moves the bobber back itself while clients only change their visual state.
        StartCoroutine(ServerReturnToSpawnCoroutine());
    }
    
    [ClientRpc]
    private void RpcStartReturn()
    {
        isReturning = true;

        if (currentBobber != null)
        {
            Rigidbody rb = currentBobber.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.useGravity = false; // DÃ©sactive la gravitÃ©
            }

            var bobber = currentBobber.GetComponent<Bobber>();
            // Only the bobber's owner may send its command, so other clients skip the pull.
            if (bobber != null && bobber.isOwned)
            {
                bobber.CmdPullHookedObject(pullForce, spawnPosition.position);
            }

            BoxCollider col = currentBobber.GetComponent<BoxCollider>();
            if (col != null)
            {
                // Trigger mode lets the returning bobber pass through terrain instead of snagging
                // on it.
                col.isTrigger = true;
            }
        }
    }

    [Command]
    public void CmdDestroyBobber()
    {
        if (currentBobber != null)
        {
            // Destroying on the server removes the bobber on every client as well.
            NetworkServer.Destroy(currentBobber);
            currentBobber = null;
        }

        // RÃ©initialisation de l'Ã©tat
        RpcResetState();
    }

    [ClientRpc]
    private void RpcResetState()
    {
        hasBeenThrown = false;
        isReturning = false;
        horizontalStopped = false;
        currentSag = lineSag;
        currentBobber = null;
    }

    private void CheckDistance()
    {
        if (currentBobber == null)
        {
            return;
        }
        
        // Distance is measured on the horizontal plane only, so height differences do not count
        // toward maxDistance.
        Vector3 spawnXZ = new Vector3(spawnPosition.position.x, 0, spawnPosition.position.z);
        Vector3 bobberXZ = new Vector3(currentBobber.transform.position.x, 0, currentBobber.transform.position.z);
        if (Vector3.Distance(spawnXZ, bobberXZ) >= maxDistance)
        {
            horizontalStopped = true;

            Rigidbody rb = currentBobber.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // ArrÃªte le bobber sur les axes X et Z
                Vector3 velocity = rb.linearVelocity;
                // Only horizontal speed is cleared; vertical speed is kept so the bobber still
                // falls under gravity.
                velocity.x = 0;
                velocity.z = 0;
                rb.linearVelocity = velocity;

                // Verrouille la rotation
                rb.constraints = RigidbodyConstraints.FreezeRotation;
            }
        }
    }
    
    private void UpdateLineTension()
    {
        if (isReturning)
        {
            // ğŸŸ¢ RÃ©duit doucement le tension en attendant que le joueur le rÃ©cupÃ¨re
            currentSag = Mathf.Lerp(currentSag, 0f, Time.deltaTime * returnTensionSpeed);
        }
        else if (hasBeenThrown)
        {
            // ğŸŸ¢ Force la tension si la ligne est lancÃ©e mais non rÃ©cupÃ©rÃ©e
            currentSag = Mathf.Lerp(currentSag, lineSag, Time.deltaTime * 2);
        }
    }

    
    [Server]
    private System.Collections.IEnumerator ServerReturnToSpawnCoroutine()
    {
        float elapsed = 0f;
        while (currentBobber != null)
        {
            if (currentBobber.GetComponent<BoxCollider>() != null)
            {
                currentBobber.GetComponent<BoxCollider>().isTrigger = true;
            }
            currentBobber.transform.position = Vector3.MoveTowards(
                currentBobber.transform.position,
                spawnPosition.position,
                returnSpeed * Time.deltaTime
            );
            elapsed += Time.deltaTime;

            // Supprime le bobber une fois revenu (ou après un délai) pour permettre un nouveau lancer
            if (Vector3.Distance(currentBobber.transform.position, spawnPosition.position) < 0.2f || elapsed > 4f)
            {
                NetworkServer.Destroy(currentBobber);
                currentBobber = null;
                // Clears the thrown state on all clients so a new cast is allowed.
                RpcResetState();
                yield break;
            }
            
            yield return null;
        }
    }

    private void UpdateLine()
    {
        if (!line) return; // SÃ©curitÃ©

        // With no bobber, every point collapses to the tip so no line is visible.
        if (!hasBeenThrown || currentBobber == null)
        {
            // ðŸ”¹ **Ajustement automatique au sol : la ligne rÃ©apparaÃ®t au bon endroit**
            for (int i = 0; i < lineSegments; i++)
            {
                line.SetPosition(i, spawnPosition.position);
            }
            return;
        }

        Vector3 start = spawnPosition.position;
        Vector3 end = currentBobber.transform.position;

        for (int i = 0; i < lineSegments; i++)
        {
            // t runs 0..1 across the points, e.g. 25 segments gives steps of 1/24; lineSegments
            // must be at least 2 or this divides by zero.
            float t = (float)i / (lineSegments - 1);
            Vector3 point = CalculateCurvePoint(start, end, t);

            // ðŸ”¹ VÃ©rifie si la position du point est sous le sol et la corrige
            point = AdjustPositionAboveGround(point);

            line.SetPosition(i, point);
        }
    }

    private Vector3 CalculateCurvePoint(Vector3 start, Vector3 end, float t)
    {
        // InterpolÃ© entre `start` et `end`
        Vector3 point = Vector3.Lerp(start, end, t);

        // Ajuster la gravitÃ© en fonction de la distance
        float distance = Vector3.Distance(start, end);

        // Sag proportionnel Ã  la distance pour Ã©viter que Ã§a fasse un V trop serrÃ©
        float adjustedSag = currentSag * (distance / 10);

        // GravitÃ© rÃ©aliste appliquÃ©e avec une courbe plus douce
        float gravity = 4 * adjustedSag * t * (1 - t);
        point.y -= gravity; // Applique l'effet de la gravitÃ©

        return point;
    }

    private Vector3 AdjustPositionAboveGround(Vector3 position)
    {
        // ðŸ”¹ Raycast depuis la position pour voir si une surface est en dessous
        Vector3 rayStart = new Vector3(position.x, position.y + 2f, position.z); // On dÃ©marre un peu plus haut
        // Everything except the Player layer counts as ground, so the line rests on any other
        // collider, the bobber included.
        LayerMask groundMask = ~LayerMask.GetMask("Player");
        if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 3f, groundMask)) // On dÃ©tecte uniquement le sol
        {
            float groundY = hit.point.y; // Hauteur du sol

            // ðŸ”¹ VÃ©rifie si la ligne est trop basse par rapport au sol
            if (position.y < groundY + lineHeightOffset)
            {
                position.y = groundY + lineHeightOffset; // Corrige pour que la ligne reste au-dessus
            }
        }
        return position;
    }
}
