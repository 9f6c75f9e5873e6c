/*
 * Lets a player aim at a boat part and remove it over the network, refunding its cost. While
 * deleting mode is on, a camera raycast picks the build under the crosshair each frame and swaps
 * its renderers to a ghost material. The original materials are kept so they can be restored when
 * the aim moves away or the mode is cancelled. Pressing attack sends the selected build's child
 * index to the server, which checks the request again, refunds the costs and tells every client to
 * remove the matching fake-boat part and remove or dissolve the real one.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class DeleteBuild : NetworkBehaviour
{

    [SerializeField] private Material ghostMaterialDelete;

    [SerializeField] private float deleteDistance = 10f;

    [SerializeField] private LayerMask ignoreLayers;

    [SerializeField] private EventReference eventReference;

    /// <summary>
    /// One saved material list per MeshRenderer of the selected build, in the order
    /// GetComponentsInChildren returned them; ResetBuild matches them back by that same index.
    /// </summary>
    private List<List<Material>> materials = new List<List<Material>>();
    public bool isDeleting = false;
    private GameObject selectedBuild;
    private BoatManager boatManager;
    private FakeBoat fakeBoat;
    private InputAction destroyInput;
    void Start()
    {
        destroyInput = InputSystem.actions.FindAction("Attack");
        boatManager = FindFirstObjectByType<BoatManager>(FindObjectsInactive.Include);
        fakeBoat = FindFirstObjectByType<FakeBoat>(FindObjectsInactive.Include);
    }

    void Update()
    {
        if (isDeleting)
        {
            SelectBuild();
        }

        if (destroyInput.WasPressedThisFrame())
        {
            DestroyBuild();
        }
    }

    public void Toggle()
    {
        if (!isDeleting)
        {
            isDeleting = true;
        }
        else
        {
            Cancel();
        }
    }

    public void Cancel()
    {
        ResetBuild();

        isDeleting = false;
        selectedBuild = null;
        materials.Clear();
    }

    private void SelectBuild()
    {
        if (Camera.main != null)
        {
            Vector3 rayOrigin = Camera.main.transform.position;
            Vector3 rayDirection = Camera.main.transform.forward;

            // The ignore mask is inverted so the ray hits every layer except the ignored ones, up
            // to deleteDistance units away.
            if (Physics.Raycast(rayOrigin, rayDirection, out RaycastHit hit, deleteDistance, ~ignoreLayers))
            {
                BoatBuild boatBuild = hit.collider.gameObject.GetComponentInParent<BoatBuild>();

                if (boatBuild && !boatBuild.isDestroyed)
                {
                    // This runs every frame, even when the same build is hit again, so its saved
                    // materials are put back before they are captured and ghosted anew.
                    if (selectedBuild)
                    {
                        ResetBuild();
                    }

                    selectedBuild = boatBuild.gameObject;
                    
                    SetSelectedMaterial();
                    
                    return;
                }
            }

            // A miss, or a hit on something that is not a live build, restores and drops the
            // current selection.
            ResetBuild();
        }
    }

    private void SetSelectedMaterial()
    {
        materials.Clear();
        
        MeshRenderer[] renderers = selectedBuild.GetComponentsInChildren<MeshRenderer>();
        
        foreach (var r in renderers)
        {
            List<Material> originalMaterials = new List<Material>(r.sharedMaterials);
            materials.Add(originalMaterials);
            
            // Every slot gets the ghost material, so a renderer with three materials still has
            // three slots, all using the ghost material.
            Material[] transparentMaterials = new Material[r.sharedMaterials.Length];
            for (int i = 0; i < transparentMaterials.Length; i++)
            {
                transparentMaterials[i] = ghostMaterialDelete;
            }
            r.materials = transparentMaterials;
        }
    }

    private void ResetBuild()
    {
        if (!selectedBuild)
            return;

        MeshRenderer[] renderers = selectedBuild.GetComponentsInChildren<MeshRenderer>();

        for (var i = 0; i < renderers.Length && i < materials.Count; i++)
        {
            renderers[i].materials = materials[i].ToArray();
        }

        selectedBuild = null;
    }

    private void DestroyBuild()
    {
        if (selectedBuild == null)
            return;
        
        // The last remaining part of the boat can never be removed; the server repeats this check.
        if (boatManager.GetBoat().GetPartsCount() <= 1)
            return;

        if (!CheckCanDestroy(selectedBuild.GetComponent<BoatBuild>()))
            return;
        
        // GameObjects without a network identity cannot be sent, so the build is identified by its
        // position among its parent's children, which the server reads as a child index of the
        // boat.
        int selectedBuildIndex = selectedBuild.transform.GetSiblingIndex();
        
        CmdDestroyBuild(selectedBuildIndex);
    }

    [Command(requiresAuthority = false)]
    public void CmdDestroyBuild(int buildIndex)
    {
        if (buildIndex < 0 || buildIndex >= boatManager.GetBoat().transform.childCount)
        {
            Debug.LogError("CmdDestroyBuild: Index out of range: " + buildIndex);
            return;
        }

        if (boatManager.GetBoat().GetPartsCount() <= 1)
            return;

        GameObject build = boatManager.GetBoat().transform.GetChild(buildIndex).gameObject;

        BoatBuild boatBuild = build.GetComponent<BoatBuild>();
        if (!boatBuild || boatBuild.isDestroyed || !CheckCanDestroy(boatBuild))
            return;

        Vector3 destroyPos = build.transform.position;

        foreach (var cost in boatBuild.buildData.costList)
        {
            Inventory.instance.CmdAddItem(cost);
        }

        // Networked builds are only dissolved on every client through DestroyBuild; plain builds
        // are destroyed by each client itself in RpcDestroyBuild, by index.
        bool isNetworkedBuild = build.GetComponent<NetworkIdentity>() != null;
        if (isNetworkedBuild)
        {
            DestroyBuild(build);
        }

        RpcDestroyBuild(buildIndex, destroyPos, !isNetworkedBuild);
    }

    [ClientRpc]
    private void DestroyBuild(GameObject build)
    {
        StartCoroutine(build.GetComponent<BoatBuild>().SetInvisible(1f));
    }

    [ClientRpc]
    private void RpcDestroyBuild(int buildIndex, Vector3 destroyPos, bool destroyLocalBoatPart)
    {
        if (buildIndex < 0 || buildIndex >= fakeBoat.transform.childCount)
        {
            Debug.LogError("RpcDestroyFakeBuild: Index out of range: " + buildIndex);
            return;
        }
        Destroy(fakeBoat.transform.GetChild(buildIndex).gameObject);
        RuntimeManager.PlayOneShot(eventReference, destroyPos);

        if (destroyLocalBoatPart)
        {
            if (buildIndex < 0 || buildIndex >= boatManager.GetBoat().transform.childCount)
            {
                Debug.LogError("RpcDestroyFakeBuild#2: Index out of range: " + buildIndex);
                return;
            }
            Destroy(boatManager.GetBoat().transform.GetChild(buildIndex).gameObject);
        }

        boatManager.GetBoat().UpdateBoat();
    }
    
    /// <summary>
    /// Only grounding parts are checked: one cannot be removed while any Tools or Decoration build
    /// overlaps its collider, and every other category always passes.
    /// </summary>
    public bool CheckCanDestroy(BoatBuild boatBuild)
    {
        // Check only groundings
        if (boatBuild.buildData.category == BuildCategory.Grounding)
        {
            Collider col = boatBuild.GetComponentInChildren<Collider>(true);
            col.enabled = true;

            // Overlap box check
            Collider[] colliders = Physics.OverlapBox(col.bounds.center, col.bounds.extents, col.transform.rotation);
            // OverlapBox uses the collider's world bounds as a coarse test; ComputePenetration
            // below confirms that each candidate truly intersects before its category is looked
            // at.
            foreach (Collider hitCol in colliders)
            {
                // Skip self
                if (hitCol == col)
                    continue;
                
                if (Physics.ComputePenetration(
                        col, col.transform.position, col.transform.rotation,
                        hitCol, hitCol.transform.position, hitCol.transform.rotation,
                        out Vector3 dir, out float dist))
                {
                    BoatBuild otherBuild = hitCol.GetComponentInParent<BoatBuild>();
                    if (otherBuild)
                    {
                        Debug.Log("Collide with : " + otherBuild.buildData.category);
                        // Interruption
                        if (otherBuild.buildData.category == BuildCategory.Tools
                            || otherBuild.buildData.category == BuildCategory.Decoration)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        
        return true;
    }
}
